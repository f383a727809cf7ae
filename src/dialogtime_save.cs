/*
 * Keeps one integer on the world, a last-use time that starts at -5, and saves it with the game
 * through ExposeData; other code reads and writes it via LastuseTime.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace ClassLibrary1
{
    public class dialogtime_save : WorldComponent
    {
        //用于存储时间
        private int lastuse_time = -5;
        public dialogtime_save(World world) : base(world)
        {
        }
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref lastuse_time, "lastuse_time");
        }
        public int LastuseTime
        {
            get => lastuse_time;
            set => lastuse_time = value;
        }
    }
}
