// Stand-in for the game's pawns: factions, skills, traits, moods, inspirations, hediffs ticked with
// their comps, the use-comms job and pawn generation.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public class Name
    {
        private readonly string name;

        public Name(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    public class Pawn : ThingWithComps
    {
        public PawnKindDef kindDef;
        public Name Name;
        public Faction Faction;
        /// <summary>What a trader pawn brings; null for other pawns.</summary>
        public TraderKindDef traderKind;
        public Job CurJob;
        public Pawn_StoryTracker story = new Pawn_StoryTracker();
        public Pawn_SkillTracker skills = new Pawn_SkillTracker();
        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
        public Pawn_MindState mindState = new Pawn_MindState();

        /// <summary>
        /// Only the faction is checked here; the game's IsColonist also requires a humanlike race.
        /// </summary>
        public bool IsColonist => Faction == Faction.OfPlayer;
        public Inspiration Inspiration => mindState.inspirationHandler.CurState;

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            map.mapPawns.AllPawnsSpawned.Add(this);
        }

        public override void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            Map.mapPawns.AllPawnsSpawned.Remove(this);
            base.DeSpawn(mode);
        }

        /// <summary>
        /// Ticks the hediffs, then works the job: the pawn steps toward its target, and once next
        /// to it releases the target and opens comms.
        /// </summary>
        public override void Tick()
        {
            foreach (Hediff hediff in health.hediffSet.hediffs.ToList()) hediff.Tick();
            if (CurJob == null) return;
            IntVec3 target = CurJob.targetA.Position;
            if (!Position.InHorDistOf(target, 1.5f))
            {
                // Each tick moves the pawn one cell, diagonally when both offsets are nonzero, and
                // it passes through walls and anything else in the way. The game paths around
                // impassable cells and moves the pawn at its own speed.
                Position = new IntVec3(Position.x + Math.Sign(target.x - Position.x), 0, Position.z + Math.Sign(target.z - Position.z));
                return;
            }
            Job job = CurJob;
            CurJob = null;
            Map.reservationManager.Release(job.targetA, this);
            job.commTarget.TryOpenComms(this);
        }
    }

    public class Pawn_StoryTracker
    {
        public TraitSet traits = new TraitSet();
    }

    public class Pawn_SkillTracker
    {
        public List<SkillRecord> skills = new List<SkillRecord>();

        public SkillRecord GetSkill(SkillDef def) => skills.Find(s => s.def == def);
    }

    public class SkillRecord
    {
        public SkillDef def;
        public int Level;
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood = new Need_Mood();
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();

        /// <summary>A hediff of a def the pawn already has merges into it, adding its severity.</summary>
        public void AddHediff(Hediff hediff)
        {
            Hediff same = hediffSet.GetFirstHediffOfDef(hediff.def);
            if (same != null) same.Severity += hediff.Severity;
            else hediffSet.hediffs.Add(hediff);
        }

        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();

        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.Find(h => h.def == def);
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(HediffWithComps);
        public float initialSeverity = 0.5f;
        public List<HediffCompProperties> comps = new List<HediffCompProperties>();
    }

    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;
        public float Severity;

        public virtual void Tick() { }
    }

    public class HediffWithComps : Hediff
    {
        public List<HediffComp> comps = new List<HediffComp>();

        public override void Tick()
        {
            float severityAdjustment = 0f;
            foreach (HediffComp comp in comps) comp.CompPostTick(ref severityAdjustment);
            Severity += severityAdjustment;
        }
    }

    public class HediffCompProperties
    {
        public Type compClass;
    }

    public class HediffComp
    {
        public HediffWithComps parent;
        public HediffCompProperties props;

        public Pawn Pawn => parent.pawn;

        public virtual void CompPostTick(ref float severityAdjustment) { }
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            hediff.Severity = def.initialSeverity;
            if (hediff is HediffWithComps withComps)
                foreach (HediffCompProperties props in def.comps)
                {
                    var comp = (HediffComp)Activator.CreateInstance(props.compClass);
                    comp.parent = withComps;
                    comp.props = props;
                    withComps.comps.Add(comp);
                }
            return hediff;
        }
    }

    public static class Gen
    {
        /// <summary>True once every interval ticks, on a tick offset by the thing's ID.</summary>
        public static bool IsHashIntervalTick(this Thing thing, int interval) => (Find.TickManager.TicksGame + thing.thingIDNumber) % interval == 0;
    }
}

namespace RimWorld
{
    using Verse;

    public class Faction : ICommunicable
    {
        public string name;
        public bool isPlayer;

        public static Faction OfPlayer => Find.World.factions.Find(f => f.isPlayer);

        public string GetCallLabel() => name;
        public string GetInfoText() => name;
        /// <summary>
        /// This stub only logs a line, where the game opens the negotiation dialog with the
        /// faction.
        /// </summary>
        public void TryOpenComms(Pawn negotiator) => Log.Message(negotiator.Name + " talks with " + name);
        public Faction GetFaction() => this;
        public FloatMenuOption CommFloatMenuOption(Building_CommsConsole console, Pawn negotiator) =>
            new FloatMenuOption(GetCallLabel(), () => console.GiveUseCommsJob(negotiator, this));
    }

    public class SkillDef : Def
    {
    }

    public class TraitDegreeData
    {
        public string label;
        public int degree;
    }

    public class TraitDef : Def
    {
        public List<TraitDegreeData> degreeDatas = new List<TraitDegreeData>();
    }

    public class Trait
    {
        public TraitDef def;
        public int Degree;

        public Trait(TraitDef def, int degree = 0, bool forced = false)
        {
            // The forced argument is dropped here; the game's Trait keeps it.
            this.def = def;
            Degree = degree;
        }
    }

    public class TraitSet
    {
        public List<Trait> allTraits = new List<Trait>();

        public void GainTrait(Trait trait) => allTraits.Add(trait);

        public void RemoveTrait(Trait trait) => allTraits.Remove(trait);
    }

    public class ThoughtDef : Def
    {
        public Type thoughtClass = typeof(Thought_Memory);
    }

    public class Thought_Memory
    {
        public ThoughtDef def;
        public int moodOffset;
    }

    public class Need_Mood
    {
        public ThoughtHandler thoughts = new ThoughtHandler();
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories = new MemoryThoughtHandler();
    }

    public class MemoryThoughtHandler
    {
        public List<Thought_Memory> Memories = new List<Thought_Memory>();

        /// <summary>Adds a memory of the def unless the pawn already has one.</summary>
        public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null)
        {
            if (Memories.Any(m => m.def == def)) return;
            var memory = (Thought_Memory)Activator.CreateInstance(def.thoughtClass);
            memory.def = def;
            Memories.Add(memory);
        }
    }

    public class InspirationDef : Def
    {
    }

    public class Inspiration
    {
        public InspirationDef def;
    }

    public class Pawn_MindState
    {
        public InspirationHandler inspirationHandler = new InspirationHandler();
    }

    public class InspirationHandler
    {
        public Inspiration CurState;

        public bool TryStartInspiration(InspirationDef def, string reason = null, bool sendLetter = true)
        {
            // Only an inspiration that is already active blocks a new one here, and no letter is
            // sent whatever sendLetter says. The game also asks the def's worker whether the
            // inspiration can occur, and sends a letter when sendLetter is true.
            if (CurState != null) return false;
            CurState = new Inspiration { def = def };
            return true;
        }
    }

    public class PawnKindDef : Def
    {
        public ThingDef race;
    }

    public class TraderKindDef : Def
    {
    }

    public enum PawnGenerationContext { NonPlayer, PlayerStarter }

    public class PawnGenerationRequest
    {
        public readonly PawnKindDef KindDef;
        public readonly Faction Faction;

        /// <summary>The stand-in reads the kind and faction; the further options are taken and ignored.</summary>
        public PawnGenerationRequest(PawnKindDef kind, Faction faction, PawnGenerationContext context, params object[] options)
        {
            KindDef = kind;
            Faction = faction;
        }
    }

    public static class PawnGenerator
    {
        /// <summary>A pawn of the kind's race with every skill at a random level 0 to 8 and one random trait degree.</summary>
        public static Pawn GeneratePawn(PawnGenerationRequest request)
        {
            var pawn = (Pawn)ThingMaker.MakeThing(request.KindDef.race);
            pawn.kindDef = request.KindDef;
            pawn.Faction = request.Faction;
            pawn.Name = new Name("Pawn " + pawn.thingIDNumber);
            pawn.skills.skills = DefDatabase<SkillDef>.AllDefsListForReading.Select(d => new SkillRecord { def = d, Level = Rand.Range(0, 9) }).ToList();
            TraitDef trait = DefDatabase<TraitDef>.AllDefsListForReading.RandomElement();
            pawn.story.traits.GainTrait(new Trait(trait, trait.degreeDatas.RandomElement().degree));
            return pawn;
        }
    }
}
