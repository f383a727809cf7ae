// Stand-in for the game's things: thing defs and comps, stats read from the def, quality, art,
// minifying, plants, buildings and the crafting step GenRecipe.PostProcessProduct.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public enum DestroyMode { Vanish, KillFinalize }

    public enum Traversability { Standable, Impassable }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public List<CompProperties> comps = new List<CompProperties>();
        public List<StatModifier> statBases = new List<StatModifier>();
        public ThingDef minifiedDef;
        public Traversability passability;
        public PlantProperties plant;

        public bool Minifiable => minifiedDef != null;

        public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamed(defName);
    }

    public class PlantProperties
    {
        public ThingDef harvestedThingDef;
        public bool IsTree;
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;

        public virtual void Initialize(CompProperties props) => this.props = props;
        public virtual void PostSpawnSetup(bool respawningAfterLoad) { }
        public virtual void PostDeSpawn(Map map, DestroyMode mode = DestroyMode.Vanish) { }
        public virtual void PostExposeData() { }
        public virtual string TransformLabel(string label) => label;
        public virtual string CompInspectStringExtra() => null;
    }

    public class StatDef : Def
    {
        public float defaultBaseValue;
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    /// <summary>
    /// Only the def's statBases are read, and applyPostProcess is ignored; the game's GetStatValue
    /// also runs the stat's worker, so stuff, quality and other stat parts change the value there
    /// but not here.
    /// </summary>
    public static class StatExtension
    {
        /// <summary>The def's base value for the stat, else the stat's default.</summary>
        public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true) =>
            thing.def.statBases.Find(m => m.stat == stat)?.value ?? stat.defaultBaseValue;
    }

    public class Thing : IExposable
    {
        private static int nextID;
        public ThingDef def;
        public int thingIDNumber = nextID++;
        public int stackCount = 1;
        public int HitPoints;
        public IntVec3 Position;

        public ThingDef Stuff { get; internal set; }
        public Map Map { get; private set; }
        public bool Spawned => Map != null;
        public bool Destroyed { get; private set; }
        public virtual string Label => def.label;
        public float MarketValue => this.GetStatValue(StatDefOf.MarketValue);

        public virtual string GetInspectString() => "";

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            Map = map;
            map.listerThings.Add(this);
            if (def.passability == Traversability.Impassable) map.roomGrid = null;
        }

        public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            Map.listerThings.Remove(this);
            if (def.passability == Traversability.Impassable) Map.roomGrid = null;
            Map = null;
        }

        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (Spawned) DeSpawn(mode);
            Destroyed = true;
        }

        public virtual void Tick() { }

        public virtual void ExposeData()
        {
            string stuff = Stuff?.defName;
            Scribe_Values.Look(ref stuff, "stuff");
            Scribe_Values.Look(ref Position.x, "x");
            Scribe_Values.Look(ref Position.z, "z");
            Scribe_Values.Look(ref stackCount, "stackCount", 1);
            Scribe_Values.Look(ref HitPoints, "hitPoints");
            if (Scribe.mode == LoadSaveMode.LoadingVars && stuff != null) Stuff = ThingDef.Named(stuff);
        }
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();

        public override string Label => comps.Aggregate(base.Label, (label, comp) => comp.TransformLabel(label));

        public void InitializeComps()
        {
            foreach (CompProperties props in def.comps)
            {
                var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comps.Add(comp);
                comp.Initialize(props);
            }
        }

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        public override string GetInspectString() => string.Join("\n", comps.Select(c => c.CompInspectStringExtra()).Where(s => s != null));

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            comps.ForEach(c => c.PostSpawnSetup(respawningAfterLoad));
        }

        public override void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            Map map = Map;
            base.DeSpawn(mode);
            comps.ForEach(c => c.PostDeSpawn(map, mode));
        }

        public override void ExposeData()
        {
            base.ExposeData();
            if (Scribe.mode == LoadSaveMode.LoadingVars) InitializeComps();
            comps.ForEach(c => c.PostExposeData());
        }
    }

    public static class ThingCompUtility
    {
        public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();
    }

    public class Building : ThingWithComps
    {
    }

    public class MinifiedThing : ThingWithComps
    {
        public Thing InnerThing;
    }

    public static class MinifyUtility
    {
        public static MinifiedThing MakeMinified(this Thing thing)
        {
            // Unlike the game's MakeMinified, this neither despawns a spawned thing nor checks
            // that the def is minifiable before using minifiedDef.
            var minified = (MinifiedThing)ThingMaker.MakeThing(thing.def.minifiedDef);
            minified.InnerThing = thing;
            minified.HitPoints = thing.HitPoints;
            return minified;
        }

        public static Thing GetInnerIfMinified(this Thing thing) => thing is MinifiedThing minified ? minified.InnerThing : thing;
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.Stuff = stuff;
            thing.HitPoints = (int)thing.GetStatValue(StatDefOf.MaxHitPoints);
            (thing as ThingWithComps)?.InitializeComps();
            return thing;
        }
    }
}

namespace RimWorld
{
    using Verse;

    public enum QualityCategory { Awful, Poor, Normal, Good, Excellent, Masterwork, Legendary }

    public enum ArtGenerationContext { Outsider, Colony }

    public class CompQuality : ThingComp
    {
        private QualityCategory qualityInt = QualityCategory.Normal;

        public QualityCategory Quality => qualityInt;

        public void SetQuality(QualityCategory quality, ArtGenerationContext source)
        {
            qualityInt = quality;
            parent.TryGetComp<CompArt>()?.InitializeArt(source);
        }
    }

    /// <summary>What a work of art depicts.</summary>
    public class TaleReference
    {
        public readonly Thing subject;

        public TaleReference(Thing subject)
        {
            this.subject = subject;
        }
    }

    public class CompArt : ThingComp
    {
        private string authorNameInt;
        private string titleInt;
        private TaleReference taleRef;

        public string AuthorName => authorNameInt;
        public string Title { get => titleInt; set => titleInt = value; }
        public TaleReference TaleRef => taleRef;

        public void JustCreatedBy(Pawn pawn) => authorNameInt = pawn.Name?.ToString();

        /// <summary>
        /// The source is ignored and the subject is always the parent; in the game the context
        /// feeds the choice of tale and the generated title instead.
        /// </summary>
        public void InitializeArt(ArtGenerationContext source) => InitializeArt((Thing)null);

        /// <summary>Picks a tale about the related thing, or this one, and titles the work after it.</summary>
        public void InitializeArt(Thing relatedThing)
        {
            if (taleRef == null) taleRef = new TaleReference(relatedThing ?? parent);
            if (titleInt == null) titleInt = "Study of " + taleRef.subject.def.label + " #" + taleRef.subject.thingIDNumber;
        }
    }

    public class ITab_Art
    {
#pragma warning disable CS0169
        private string cachedImageDescription;
#pragma warning restore CS0169
    }

    public class CompProperties_Power : CompProperties
    {
    }

    public class CompPowerTrader : ThingComp
    {
        public float PowerOutput;
        public bool PowerOn = true;
    }

    public class Plant : ThingWithComps
    {
        public float Growth;

        /// <summary>The stand-in has no soil, light or temperature, so plants grow at the base rate.</summary>
        public float GrowthRate => 1f;
    }

    public class RecipeDef : Def
    {
        public SkillDef workSkill;
    }

    public static class QualityUtility
    {
        /// <summary>A letter for masterwork and legendary products, naming the product.</summary>
        public static void SendCraftNotification(Thing thing, Pawn worker)
        {
            Thing inner = thing.GetInnerIfMinified();
            CompQuality quality = inner.TryGetComp<CompQuality>();
            if (worker == null || quality == null || quality.Quality < QualityCategory.Masterwork) return;
            Find.LetterStack.ReceiveLetter(quality.Quality + " " + inner.Label, worker.Name + " made " + inner.Label, LetterDefOf.PositiveEvent, new LookTargets(thing));
        }
    }

    public static class GenRecipe
    {
        /// <summary>
        /// The last step of crafting one product: quality from the worker's skill in the recipe's
        /// work skill (a third of the level, so 15 is masterwork and 18 legendary), the worker
        /// signs the art, a notification, and what can be minified is minified.
        /// </summary>
        public static Thing PostProcessProduct(Thing product, RecipeDef recipeDef, Pawn worker)
        {
            CompQuality compQuality = product.TryGetComp<CompQuality>();
            if (compQuality != null)
            {
                // The game rolls quality at random around the worker's skill; here the level alone
                // fixes it.
                compQuality.SetQuality((QualityCategory)Math.Min(worker.skills.GetSkill(recipeDef.workSkill).Level / 3, 6), ArtGenerationContext.Colony);
                QualityUtility.SendCraftNotification(product, worker);
            }
            product.TryGetComp<CompArt>()?.JustCreatedBy(worker);
            if (product.def.Minifiable)
                product = product.MakeMinified();
            return product;
        }
    }
}
