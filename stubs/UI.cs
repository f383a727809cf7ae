// Stand-in for the game's interface and events: windows drawn one frame at a time, widgets driven
// by set input instead of a mouse, messages, letters, the comms console, incidents and the queue of
// those still to come, and the DefOf classes filled from the loaded defs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse
{
    public abstract class Window
    {
        public bool draggable, doCloseX, forcePause, preventCameraMotion = true;
        public Rect windowRect;

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);

        public abstract void DoWindowContents(Rect inRect);

        /// <summary>
        /// Only drops the window from the list; the game's Close goes through the window stack's
        /// removal, which runs the close hooks and sound.
        /// </summary>
        public virtual void Close() => Find.WindowStack.Windows.Remove(this);
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();

        public void Add(Window window) => Windows.Add(window);

        /// <summary>One GUI frame: every open window draws its contents.</summary>
        public void WindowStackOnGUI()
        {
            // Every window draws in a rect of its InitialSize at the origin, whatever its
            // windowRect; clearing drawn and zeroing fieldIndex first makes drawn hold one frame
            // and makes the keys of typing count text fields from 0 in each frame.
            Widgets.drawn.Clear();
            Widgets.fieldIndex = 0;
            foreach (Window window in Windows.ToList())
                window.DoWindowContents(new Rect(0f, 0f, window.InitialSize.x, window.InitialSize.y));
        }
    }

    public static class Widgets
    {
        /// <summary>Input for the coming frames: the caption of the button to click, and text typed into the n-th text field drawn in a frame.</summary>
        public static string click;
        public static readonly Dictionary<int, string> typing = new Dictionary<int, string>();
        /// <summary>The labels and button captions drawn in the last frame, in order.</summary>
        public static readonly List<string> drawn = new List<string>();
        internal static int fieldIndex;

        public static void Label(Rect rect, string label) => drawn.Add(label);

        public static string TextField(Rect rect, string text)
        {
            // Typed text is appended once to the current text and then removed, so a later frame
            // leaves the field as the caller passes it; a null text gives an empty string.
            if (typing.TryGetValue(fieldIndex, out string typed))
            {
                typing.Remove(fieldIndex);
                text += typed;
            }
            fieldIndex++;
            return text ?? "";
        }

        public static bool ButtonText(Rect rect, string label, bool drawBackground = true, bool doMouseoverSound = true, bool active = true)
        {
            drawn.Add(label);
            // An inactive button still lists its caption in drawn but never fires; a matching
            // click is used up, so only the first button with that caption fires.
            if (!active || label != click) return false;
            click = null;
            return true;
        }

        /// <summary>Nothing is drawn, so there is nothing to clip or scroll.</summary>
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true) { }

        public static void EndScrollView() { }
    }

    public class MessageTypeDef : Def
    {
    }

    public static class Messages
    {
        /// <summary>Every message shown, oldest first.</summary>
        public static readonly List<string> shown = new List<string>();

        public static void Message(string text, MessageTypeDef def, bool historical = true)
        {
            shown.Add(text);
            Log.Message(text);
        }
    }

    public class LetterDef : Def
    {
    }

    public class LookTargets
    {
        public readonly Thing thing;

        public LookTargets(Thing thing)
        {
            this.thing = thing;
        }
    }

    public class Letter
    {
        public string label, text;
        public LetterDef def;
        public LookTargets lookTargets;
    }

    public class LetterStack
    {
        public readonly List<Letter> letters = new List<Letter>();

        public void ReceiveLetter(string label, string text, LetterDef textLetterDef, LookTargets lookTargets = null)
        {
            letters.Add(new Letter { label = label, text = text, def = textLetterDef, lookTargets = lookTargets });
            Log.Message(label + ": " + text);
        }
    }

    public class FloatMenuOption
    {
        public readonly string Label;
        public readonly Action action;

        public FloatMenuOption(string label, Action action)
        {
            Label = label;
            this.action = action;
        }
    }
}

namespace RimWorld
{
    using Verse;

    public interface ICommunicable
    {
        string GetCallLabel();
        string GetInfoText();
        void TryOpenComms(Pawn negotiator);
        Faction GetFaction();
        FloatMenuOption CommFloatMenuOption(Building_CommsConsole console, Pawn negotiator);
    }

    public class Building_CommsConsole : Building
    {
        public bool CanUseCommsNow => Spawned && (GetComp<CompPowerTrader>()?.PowerOn ?? true);

        /// <summary>Every faction but the pawn's own.</summary>
        public IEnumerable<ICommunicable> GetCommTargets(Pawn myPawn) => Find.World.factions.Where(f => f != myPawn.Faction).Cast<ICommunicable>();

        /// <summary>Reserves the console for the pawn and sends it there to talk with the target.</summary>
        public void GiveUseCommsJob(Pawn negotiator, ICommunicable target)
        {
            if (Map.reservationManager.Reserve(negotiator, this))
                negotiator.CurJob = new Job { targetA = this, commTarget = target };
        }
    }

    public class IncidentParms
    {
        public Map target;
        public bool forced;
        public TraderKindDef traderKind;
        public float points;
    }

    public class IncidentDef : Def
    {
        public Type workerClass;
        private IncidentWorker workerInt;

        public IncidentWorker Worker => workerInt ?? (workerInt = (IncidentWorker)Activator.CreateInstance(workerClass));
    }

    public abstract class IncidentWorker
    {
        public bool TryExecute(IncidentParms parms) => TryExecuteWorker(parms);

        protected abstract bool TryExecuteWorker(IncidentParms parms);
    }

    public class IncidentWorker_TraderCaravanArrival : IncidentWorker
    {
        /// <summary>A trader of the given kind, or a random kind, walks in at a map edge, and a letter tells of it.</summary>
        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            TraderKindDef kind = parms.traderKind ?? DefDatabase<TraderKindDef>.AllDefsListForReading.RandomElement();
            Pawn trader = PawnGenerator.GeneratePawn(new PawnGenerationRequest(PawnKindDefOf.Trader, Find.World.factions.First(f => !f.isPlayer), PawnGenerationContext.NonPlayer));
            trader.traderKind = kind;
            GenSpawn.Spawn(trader, CellFinder.RandomEdgeCell(parms.target), parms.target);
            Find.LetterStack.ReceiveLetter("Caravan: " + kind.defName, trader.Name + " brings " + kind.defName, LetterDefOf.PositiveEvent, new LookTargets(trader));
            return true;
        }
    }

    public class Storyteller
    {
        public readonly IncidentQueue incidentQueue = new IncidentQueue();
    }

    /// <summary>Incidents waiting for their tick; saved with the game, so they come after a load too.</summary>
    public class IncidentQueue : IExposable
    {
        private List<QueuedIncident> queued = new List<QueuedIncident>();

        public void Add(IncidentDef def, int fireTick, IncidentParms parms) =>
            queued.Add(new QueuedIncident { def = def.defName, fireTick = fireTick, parms = parms });

        internal void IncidentQueueTick()
        {
            foreach (QueuedIncident incident in queued.Where(q => q.fireTick <= Find.TickManager.TicksGame).ToList())
            {
                queued.Remove(incident);
                DefDatabase<IncidentDef>.GetNamed(incident.def).Worker.TryExecute(incident.parms);
            }
        }

        public void ExposeData()
        {
            if (Scribe.mode == LoadSaveMode.Saving) Scribe.curNode.Add(queued.Select(q => new XElement("li")));
            if (Scribe.mode == LoadSaveMode.LoadingVars) queued = Scribe.curNode.Elements("li").Select(e => new QueuedIncident()).ToList();
            foreach (var (incident, node) in queued.Zip(Scribe.curNode.Elements("li"), (q, e) => (q, e))) Scribe.Expose(incident, node);
        }

        private class QueuedIncident : IExposable
        {
            public string def;
            public int fireTick;
            public IncidentParms parms = new IncidentParms();

            public void ExposeData()
            {
                int map = Find.Maps.IndexOf(parms.target);
                string traderKind = parms.traderKind?.defName;
                Scribe_Values.Look(ref def, "def");
                Scribe_Values.Look(ref fireTick, "fireTick");
                Scribe_Values.Look(ref map, "map");
                Scribe_Values.Look(ref parms.forced, "forced");
                Scribe_Values.Look(ref traderKind, "traderKind");
                Scribe_Values.Look(ref parms.points, "points");
                if (Scribe.mode != LoadSaveMode.LoadingVars) return;
                parms.target = map < 0 ? null : Find.Maps[map];
                parms.traderKind = DefDatabase<TraderKindDef>.GetNamedSilentFail(traderKind);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute
    {
    }

    [DefOf]
    public static class ThingDefOf
    {
        public static ThingDef Silver;
    }

    [DefOf]
    public static class StatDefOf
    {
        public static StatDef Beauty, MaxHitPoints, MarketValue;
    }

    [DefOf]
    public static class RoomStatDefOf
    {
        public static RoomStatDef Space;
    }

    [DefOf]
    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NegativeEvent, PositiveEvent, ThreatBig;
    }

    [DefOf]
    public static class LetterDefOf
    {
        public static LetterDef PositiveEvent, NegativeEvent;
    }

    [DefOf]
    public static class IncidentDefOf
    {
        public static IncidentDef TraderCaravanArrival;
    }

    [DefOf]
    public static class PawnKindDefOf
    {
        public static PawnKindDef Colonist, Trader;
    }
}
