/*
 * Hediff comp properties that attach StatueAura_WorkBoostComps to a hediff def.
 */
using RimWorld;
using Verse;

namespace ClassLibrary1
{
    public class StatueAura_WorkBoost: HediffCompProperties
    {
        public StatueAura_WorkBoost()
        {
            this.compClass = typeof(StatueAura_WorkBoostComps);
        }
    }
}
