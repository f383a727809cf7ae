/*
 * Hediff comp properties that attach StatueAura_RestBoostComps to a hediff def.
 */
using RimWorld;
using Verse;

namespace ClassLibrary1
{
    public class StatueAura_RestBoost: HediffCompProperties
    {
        public StatueAura_RestBoost() 
        {
            this.compClass = typeof(StatueAura_RestBoostComps);
        }
    }
}
