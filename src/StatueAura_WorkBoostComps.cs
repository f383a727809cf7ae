/*
 * Keeps the work-aura hediff only while its pawn is indoors in a room that holds a unique
 * sculpture rolled for work (4). The check runs every 60 ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace ClassLibrary1
{
    public class StatueAura_WorkBoostComps : HediffComp
    {
        public override void CompPostTick(ref float severityAdjustment)
        {
            base.CompPostTick(ref severityAdjustment);
            // IsHashIntervalTick staggers pawns so they run this check on different ticks within
            // each 60-tick window.
            if (base.Pawn.IsHashIntervalTick(60))
            {
                Hediff hediff = this.parent;
                Room room = base.Pawn.GetRoom();
                // No room, as for a pawn off the map, or a room that counts as outdoors for work
                // ends the boost at once.
                if ((room == null || room.OutdoorsForWork) && hediff != null) { Pawn.health.RemoveHediff(hediff); return; }
                IEnumerable<Building> buildings = room.ContainedThings<Building>();
                foreach (Building building in buildings)
                {
                    if (building.def.defName.Contains("_Unique"))
                    {
                        SculptureFuctionComp compf = building.TryGetComp<SculptureFuctionComp>();
                        if (compf.fuction == 4)
                        {
                            //如果小人所在房间也装饰有该雕像，则不判断直接返回
                            return;
                        }
                    }
                }
                // Reached only when no matching sculpture was found in the pawn's room.
                Pawn.health.RemoveHediff(hediff);
            }
        }
    }
}
