// Stand-in for HugsLib: the controller with its distributed ticker and tick delay scheduler, both
// driven by the stand-in game's ticks. A new game gets a new controller.
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace HugsLib
{
    public class HugsLibController
    {
        public static HugsLibController Instance { get; internal set; }
        public DistributedTicker DistributedTicker { get; } = new DistributedTicker();
        public TickDelayScheduler TickDelayScheduler { get; } = new TickDelayScheduler();

        internal void Tick(int ticksGame)
        {
            DistributedTicker.Tick(ticksGame);
            TickDelayScheduler.Tick(ticksGame);
        }
    }

    /// <summary>
    /// Runs each callback once its ticks have passed, again every interval when it repeats, and
    /// never once its owner is destroyed.
    /// </summary>
    public class TickDelayScheduler
    {
        protected class Entry
        {
            public Action callback;
            public int interval, due;
            public Thing owner;
            public bool repeat;
        }

        protected readonly List<Entry> entries = new List<Entry>();

        public void ScheduleCallback(Action callback, int dueInTicks, Thing owner = null, bool repeat = false)
        {
            entries.Add(new Entry { callback = callback, interval = dueInTicks, due = Find.TickManager.TicksGame + dueInTicks, owner = owner, repeat = repeat });
        }

        internal void Tick(int ticksGame)
        {
            foreach (Entry entry in entries.Where(e => e.due <= ticksGame).ToList())
            {
                if (entry.repeat) entry.due += Math.Max(entry.interval, 1);
                else entries.Remove(entry);
                if (entry.owner == null || !entry.owner.Destroyed) entry.callback();
            }
        }
    }

    public class DistributedTicker : TickDelayScheduler
    {
        public void RegisterTickability(Action callback, int tickInterval, Thing owner) => ScheduleCallback(callback, tickInterval, owner, true);

        public void UnregisterTickability(Thing owner) => entries.RemoveAll(e => e.owner == owner);
    }
}
