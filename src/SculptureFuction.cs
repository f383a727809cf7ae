/*
 * Gives each sculpture carrying this comp one of six effects, rolled once and saved. From spawn
 * until despawn, HugsLib's distributed ticker runs that effect on the sculpture every 2500 ticks.
 * fuction picks the effect, and SetActionFromFuction maps it to inspire_action both on
 * initialization and after loading. Three effects reach pawns or plants within a radius set by the
 * Small, Large or Grand part of the def name. Two add hediffs to pawns in the sculpture's room
 * when the room is small enough, and the last sets the sculpture's power output. Beauty scales
 * every effect.
 */
using HarmonyLib;
using HugsLib;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Activation;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Noise;

namespace ClassLibrary1
{
    /// <summary>
    /// Comp properties that attach SculptureFuctionComp to a thing def.
    /// </summary>
    public class SculptureFuction : CompProperties
    {
        public SculptureFuction()
        {
            this.compClass = typeof(SculptureFuctionComp);
        }
    }
    public class SculptureFuctionComp : ThingComp
    {
        /// <summary>
        /// Effect run on each ticker call with the parent thing; assigned only by
        /// SetActionFromFuction.
        /// </summary>
        public Action<Thing> inspire_action;
        /// <summary>
        /// Effect index 0 to 5, with -1 meaning not yet rolled; a save without the key also loads
        /// as -1.
        /// </summary>
        public int fuction = -1; // 默认值为-1
        /// <summary>
        /// Saved so that a loaded sculpture keeps its rolled effect instead of rolling again.
        /// </summary>
        private bool initialized = false; // 添加初始化标志
        public bool spawned = false;
        public SculptureFuctionComp()
        {
        }
        public override void Initialize(CompProperties props)
        {
            base.Initialize(props);
            if (!initialized)
            {
                // Rand.Range with ints excludes the upper bound, so the roll is 0 to 5, one value
                // per effect.
                fuction = Verse.Rand.Range(0, 6);
                initialized = true;
            }
            SetActionFromFuction();
        }

        /// <summary>
        /// A value outside 0 to 5 matches no case and leaves inspire_action as it was.
        /// </summary>
        private void SetActionFromFuction()
        {
            switch (fuction)
            {
                case 0:
                    inspire_action = plant_grow;
                    break;
                case 1:
                    inspire_action = inspire;
                    break;
                case 2:
                    inspire_action = happy_moods;
                    break;
                case 3:
                    inspire_action = slumber;
                    break;
                case 4:
                    inspire_action = Swift_working;
                    break;
                case 5:
                    inspire_action = power_output;
                    break;
            }
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            // On load this replaces fuction with the saved value before the action is re-derived
            // below.
            Scribe_Values.Look(ref fuction, "fuction", -1); // 序列化fuction
            Scribe_Values.Look(ref initialized, "initialized", false); // 序列化初始化状态
            // 读档完成后，根据fuction重新设置inspire_action
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                SetActionFromFuction();
            }
        }
        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            // Runs the effect every 2500 ticks, one in-game hour, keyed by the parent so
            // PostDeSpawn can unregister it.
            HugsLibController.Instance.DistributedTicker.RegisterTickability(new Action(() => inspire_action(this.parent)), 2500, this.parent);
        }
        public override string TransformLabel(string label)
        {
            // Appends a suffix naming the effect to the label; any other value keeps the plain
            // label.
            switch (this.fuction)
            {
                case 0:
                    return base.TransformLabel(label + "(拔苗助长)");
                case 1:
                    return base.TransformLabel(label + "（灵感迸发）");
                case 2:
                    return base.TransformLabel(label + "（心理抚慰）");
                case 3:
                    return base.TransformLabel(label + "安然入眠");
                case 4:
                    return base.TransformLabel(label + "快速工作");
                case 5:
                    return base.TransformLabel(label + "电力充沛");
                default:
                    return base.TransformLabel(label);
            }
        }
        public override string CompInspectStringExtra()
        {
            // Effects 0 to 2 show a radius text; every other value shows the room-size text.
            if (this.fuction == 0 || this.fuction == 1 ||this.fuction == 2)
                return "影响范围为宏伟：20格、大型：13格、小型：8格";
            else
            {
                return "该雕像必须在房间内才能发挥作用，影响范围为：小型29格大小的房间、大型70格、宏伟不限制房间大小";
            }
        }
        public override void PostDeSpawn(Map map, DestroyMode mode = DestroyMode.Vanish)
        {

            // An error while unregistering is logged as a warning, so despawn still completes.
            try
            {
                HugsLibController.Instance.DistributedTicker.UnregisterTickability(this.parent);
            }
            catch (Exception ex)
            {
                Log.Warning($"注销Tick回调时出错: {ex.Message}");
            }
            base.PostDeSpawn(map, mode);
        }
        // 功能0:拔苗助长,可以给半径内的植物进行生长；
        // 功能1:灵感迸发,可以让在半径内的小人进入灵感状态且效果随雕像好坏变化
        // 功能2:心情buff,可以让半径内的小人心情得到提升
        // 功能3:提升小人的睡眠速率使用方法是在房间内制造这个雕像，也就是说需要封闭的房间
        // 功能4:可以提升小人在该雕像所在房间工作的效率，救急要满足有独立的封闭房间放置该雕像。
        // 功能5:雕像自身的电力输出等于雕像的美观值
        public void inspire(Thing thing)
        {
            // Radius comes from def name substrings, checked in order so a later match wins; a
            // name with none of the three gets radius 0.
            string defname = thing.def.defName;
            float radius = 0;
            if (defname.Contains("Small")) radius = 8;
            if (defname.Contains("Large")) radius = 12;
            if (defname.Contains("Grand")) radius = 20;
            foreach (Pawn pawn in thing.Map.mapPawns.AllPawnsSpawned)
            {
                if (pawn.Position.InHorDistOf(thing.Position, radius) && pawn.IsColonist)
                {
                    // Only colonists in range without a current inspiration roll, one roll per
                    // colonist per call.
                    if (pawn.Inspiration == null)
                    {
                        float beauty = thing.GetStatValue(StatDefOf.Beauty, true);
                        // Range(1, 100) yields 1 to 99, and beauty adds a hundredth of itself.
                        // Example: beauty 200 adds 2, so rolls 78 to 99 reach 80, 22 chances in 99
                        // instead of 20.
                        float chance = (Verse.Rand.Range(1, 100) + beauty * 0.01f);
                        if (chance >= 80)
                        {
                            List<InspirationDef> allInspirations = DefDatabase<InspirationDef>.AllDefsListForReading;
                            if (allInspirations.Count == 0)
                                return;

                            InspirationDef inspiration = allInspirations.RandomElement();
                            pawn.mindState.inspirationHandler.TryStartInspiration(inspiration, null, true);
                        }
                    }
                }
            }
        }
        public void happy_moods(Thing thing)
        {
            string defname = thing.def.defName;
            float radius = 0;
            if (defname.Contains("Small")) radius = 8;
            if (defname.Contains("Large")) radius = 12;
            if (defname.Contains("Grand")) radius = 20;
            foreach (Pawn pawn in thing.Map.mapPawns.AllPawnsSpawned)
            {
                if (pawn.Position.InHorDistOf(thing.Position, radius) && pawn.IsColonist)
                {
                    ThoughtDef ThoughtDef = DefDatabase<ThoughtDef>.GetNamed("StatueAuraBuff");
                    // Adds the aura memory, then sets the offset on the first matching memory in
                    // the list.
                    pawn.needs.mood.thoughts.memories.TryGainMemory(ThoughtDef);
                    List<Thought_Memory> list = pawn.needs.mood.thoughts.memories.Memories;
                    foreach (Thought_Memory thought_Memory in list)
                    {
                        if (thought_Memory.def.defName == "StatueAuraBuff")
                        {
                            // The offset is beauty / 100 truncated toward zero: beauty 350 gives
                            // 3, and beauty under 100 gives 0.
                            thought_Memory.moodOffset = (int)(thing.GetStatValue(StatDefOf.Beauty, true) * 0.01f);
                            break;
                        }
                    }
                }
            }
        }
        public void slumber(Thing thing)
        {
            string defname = thing.def.defName;
            float spaceLimit = 0;
            // Room-space limits rather than radii; Grand's 9999 in effect
            // lifts the limit.
            if (defname.Contains("Small")) spaceLimit = 29;
            if (defname.Contains("Large")) spaceLimit = 70;
            if (defname.Contains("Grand")) spaceLimit = 9999;
            float buff = 0;
            
            Room room = this.parent.GetRoom();
            if (room != null )
            {
                float area = room.GetStat(RoomStatDefOf.Space, true);
                // The room must be strictly smaller than the limit; a Small sculpture works only
                // in rooms with space under 29.
                if (area < spaceLimit)
                {
                    // Sums a hundredth of the beauty of every unique sculpture in the room rolled
                    // for rest, each against its own size limit. Example: beauties 80 and 150 give
                    // 0.8 + 1.5 = 2.3.
                    IEnumerable<Building> buildings = room.ContainedThings<Building>();
                    foreach (Building building in buildings)
                    {
                        if (building.def.defName.Contains("_Unique"))
                        {
                            SculptureFuctionComp compf = building.TryGetComp<SculptureFuctionComp>();
                            if (compf.fuction == 3)
                            {
                                switch (building.def.defName)
                                {
                                    case ("SculptureSmall_Unique"):
                                        if (area < 29)
                                            buff += building.GetStatValue(StatDefOf.Beauty, true) * 0.01f;
                                        break;
                                    case ("SculptureLarge_Unique"):
                                        if (area < 70)
                                            buff += building.GetStatValue(StatDefOf.Beauty, true) * 0.01f;
                                        break;
                                    case ("SculptureGrand_Unique"):
                                        if (area < 9999)
                                            buff += building.GetStatValue(StatDefOf.Beauty, true) * 0.01f;
                                        break;
                                }
                            }
                        }
                    }
                    // Every spawned pawn in the same room, colonist or not, gets the hediff once,
                    // and each call sets its severity, at least 0.1.
                    IReadOnlyList<Pawn> pawns = thing.Map.mapPawns.AllPawnsSpawned;
                    foreach (Pawn pawn in pawns)
                    {
                        HediffDef hediffDef = DefDatabase<HediffDef>.GetNamed("StatueAura_RestBoost");
                        Hediff hediff = pawn.health.hediffSet.GetFirstHediffOfDef(hediffDef);
                        if (pawn.GetRoom() == room)
                        {
                            if (hediff == null)
                            {
                                hediff = HediffMaker.MakeHediff(hediffDef, pawn);
                                pawn.health.AddHediff(hediff);
                            }
                            hediff.Severity = Mathf.Max(buff, 0.1f);
                        }
                    }
                }
            }
        }
        public void Swift_working(Thing thing)
        {
            string defname = thing.def.defName;
            float spaceLimit = 0;
            if (defname.Contains("Small")) spaceLimit = 29;
            if (defname.Contains("Large")) spaceLimit = 70;
            if (defname.Contains("Grand")) spaceLimit = 9999;
            float buff = 0;
            Room room = this.parent.GetRoom();
            if (room != null )
            {
                float area = room.GetStat(RoomStatDefOf.Space, true);
                if (area < spaceLimit)
                {
                    IEnumerable<Building> buildings = room.ContainedThings<Building>();
                    foreach (Building building in buildings)
                    {
                        if (building.def.defName.Contains("_Unique"))
                        {
                            SculptureFuctionComp compf = building.TryGetComp<SculptureFuctionComp>();
                            if (compf.fuction == 4)
                            {
                                switch (building.def.defName)
                                {
                                    case ("SculptureSmall_Unique"):
                                        if (area < 29)
                                            buff += building.GetStatValue(StatDefOf.Beauty, true) * 0.01f;
                                        break;
                                    case ("SculptureLarge_Unique"):
                                        if (area < 70)
                                            buff += building.GetStatValue(StatDefOf.Beauty, true) * 0.01f;
                                        break;
                                    case ("SculptureGrand_Unique"):
                                        if (area < 9999)
                                            buff += building.GetStatValue(StatDefOf.Beauty, true) * 0.01f;
                                        break;
                                }
                            }
                        }
                    }
                    // Same steps as slumber, but it counts sculptures rolled for work (4), gives
                    // the hediff only to colonists, and uses the raw sum as severity with no
                    // floor.
                    IReadOnlyList<Pawn> pawns = thing.Map.mapPawns.AllPawnsSpawned;
                    foreach (Pawn pawn in pawns)
                    {
                        HediffDef hediffDef = DefDatabase<HediffDef>.GetNamed("StatueAura_WorkBoost");
                        Hediff hediff = pawn.health.hediffSet.GetFirstHediffOfDef(hediffDef);
                        if (pawn.GetRoom() == room)
                        {
                            if (pawn.IsColonist)
                            {
                                if (hediff == null)
                                {
                                    hediff = HediffMaker.MakeHediff(hediffDef, pawn);
                                    pawn.health.AddHediff(hediff);
                                }
                                hediff.Severity = buff;
                            }
                        }
                    }
                }
            }
        }
        public void plant_grow(Thing thing)
        {
            // Radius uses else-if here, so the first match among Small, Large and Grand wins.
            IntVec3 center = this.parent.Position;
            float radius = 0;
            ThingDef thingDef = thing.def;
            if (thingDef.defName.Contains("Small")) radius = 8;
            else if (thingDef.defName.Contains("Large")) radius = 12;
            else if (thingDef.defName.Contains("Grand")) radius = 20;
            // Keeps plants in range that yield a harvest and are not trees.
            List<Plant> list = (from p in (from p in thing.Map.listerThings.GetThingsOfType<Plant>()
                                           where p.Position.InHorDistOf(center, radius)
                                           select p)
                                where p.def.plant.harvestedThingDef != null && !p.def.plant.IsTree
                                select p).ToList<Plant>();
            // Only plants past 0.15 growth and not yet mature are pushed. Each call adds
            // GrowthRate * beauty / 1000, so rate 1 with beauty 100 adds 0.1, clamped at 1.
            foreach (Plant i in list)
                if (i.Growth < 1f && i.Growth > 0.15)
                {
                    i.Growth = Mathf.Clamp(i.Growth + i.GrowthRate * thing.GetStatValue(StatDefOf.Beauty) * 0.001f, 0f, 1f);
                }
        }
        public void power_output(Thing thing)
        {
            // Needs a CompPowerTrader on the sculpture; its output is overwritten with current
            // beauty on each call.
            CompPowerTrader compPowerTrader = this.parent.GetComp<CompPowerTrader>();
            compPowerTrader.PowerOutput = this.parent.GetStatValue(StatDefOf.Beauty, true);
        }
    }
}
