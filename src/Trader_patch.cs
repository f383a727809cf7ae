/*
 * Adds a paid broadcast entry to the comms console, along with the dialogs behind it. A postfix on
 * GetCommTargets appends a new call_TraderKindBase_Luxury to every target list. Choosing it first
 * sends the pawn to the console; the next TryOpenComms on that entry counts map silver and opens
 * either Dialog_communications or Dialog_Cannot. Dialog_communications queues a forced trader
 * caravan arrival after a random tick delay with the game's incidents, takes 500 silver off the map
 * and stores the day in Dialog_time, which blocks further orders for three days. It also opens the
 * recruiting window.
 */
using RimWorld;
using Verse;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Verse.Sound;
using Verse.AI;
using Rect = UnityEngine.Rect;

namespace ClassLibrary1
{
    [HarmonyPatch(typeof(Building_CommsConsole), "GetCommTargets")]
    public static class Trader_patch
    {
        /// <summary>
        /// ToList materializes whatever enumerable vanilla returned; a fresh entry with its own
        /// arrive flag is added on every call.
        /// </summary>
        [HarmonyPostfix]
        public static void postfix(Building_CommsConsole __instance, Pawn myPawn, ref IEnumerable<ICommunicable> __result)
        {
            List<ICommunicable> targets=__result.ToList();
            targets.Add(new call_TraderKindBase_Luxury(__instance,myPawn));
            __result = targets;
        }
    }
    public class call_TraderKindBase_Luxury : ICommunicable
    {
        private Map _map;
        private Building_CommsConsole _instance;
        private Pawn _worker;
        /// <summary>
        /// False until the first TryOpenComms and never reset, so each entry sends its pawn once
        /// and opens a dialog on every later call.
        /// </summary>
        private bool arrive=false;
        public call_TraderKindBase_Luxury(Building_CommsConsole instance,Pawn negotiator)
        {
            // The map is captured from the console at creation; silver counting uses it.
            _map = instance.Map;
            _instance = instance;
            _worker = negotiator;
        }

        public string GetCallLabel()
        {
            // Checks reservations on the current map rather than _map; when the console is
            // reserved, the first respected reserver's name is appended.
            if(Find.CurrentMap.reservationManager.IsReserved(_instance))
            {
                Pawn reserver=Find.CurrentMap.reservationManager.FirstRespectedReserver(_instance, _worker);
                return "无线电广播，可以花白银找人，找商队\n该工作已预留给"+reserver.Name?.ToString();
            }
            else
            {
                return "无线电广播，可以花白银找人，找商队";
            }
        }

        public string GetInfoText()
        {
            return "无线电广播，可以花白银找人，找商队";
        }

        public void TryOpenComms(Pawn negotiator)
        {
            // First call: queue the vanilla use-comms job for this entry and mark it, without
            // charging or opening anything.
            if (!arrive)
            {
                _instance.GiveUseCommsJob(negotiator, this);
                arrive=true;
            }
            else
            {
                // Sums every silver stack the map's lister holds, e.g. stacks of 300 and 250 give
                // 550, which passes the 500 check. Nothing is removed here; the dialog charges
                // only when a caravan is ordered.
                List<Thing> things=_map.listerThings.ThingsOfDef(ThingDefOf.Silver);
                int numstack=0;
                for(int i=0;i<things.Count;i++)
                {
                    numstack+=things[i].stackCount;
                }
                if (numstack >= 500)
                {
                    Find.WindowStack.Add(new Dialog_communications(_instance, negotiator));
                }
                else
                {
                    Find.WindowStack.Add(new Dialog_Cannot());
                }
                
            }
        }

        public Faction GetFaction()
        {
           // The entry reports itself as the player's own faction.
           return Faction.OfPlayer;
        }
            public FloatMenuOption CommFloatMenuOption(Building_CommsConsole console, Pawn negotiator)
    {
        // When the console cannot be used, the option gets a null action, which the float menu
        // shows as disabled, with a power-off suffix on the label.
        if (!_instance.CanUseCommsNow)
        {
            return new FloatMenuOption(
                GetCallLabel() + "（断电不可用）",
                null
            );
        }
        // Clicking runs TryOpenComms for the pawn the menu was built for; the console argument is
        // not used, only the stored _instance.
        return new FloatMenuOption(
            GetCallLabel(),
            () => TryOpenComms(negotiator)
        );
    }
    }
    /// <summary>
    /// Caravan ordering window; it holds the console, whose map supplies the silver and the caravan
    /// target, and the pawn that opened it.
    /// </summary>
    public class Dialog_communications : Window
    {
        private Building_CommsConsole _console;
        private Pawn _worker;
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="console"></param>
        /// <param name="worker"></param>
        public Dialog_communications(Building_CommsConsole console,Pawn worker)
        {
            this._console = console;
            this._worker = worker;
            //窗口是否可以拖动
            this.draggable = false;
            //显示关闭按钮
            this.doCloseX = true;
            //窗口大小
            this.windowRect.width = 500;
            this.windowRect.height = 700;
            //暂停游戏，默认根据Building_CommsConsole原版是会暂停的也保留，原版点开可以发送呼叫的界面是暂停的
            this.forcePause = true;
            //窗口打开时允许移动相机
            this.preventCameraMotion = false;

        }
        public override void DoWindowContents(Rect canvas)
        {
            // Y offsets: slaver caravan at 50, bulk at 100, weapons at 150, luxury at 200. The
            // cooldown label reuses 100, and the recruit button sits at 150 in the column at x
            // 300.
            float slaverY = 50;
            float bulkY = 100;
            float weaponsY = 150;
            float luxuryY = 200;

            // Cooldown test on whole days: with lastuse_time 10 the buttons stay hidden through
            // day 13 and come back on day 14.
            if (GenDate.DaysPassed - Dialog_time.lastuse_time > 3)
            {
                if (Widgets.ButtonText(new Rect(0, luxuryY, 200, 30), "花500白银召唤奢饰品商队"))
                {
                    // The incident is built now, on the console's map, and queued with the game,
                    // which saves it; GetNamedSilentFail gives null for an unknown def name instead
                    // of logging an error.
                    IncidentParms parms = new IncidentParms
                    {
                        target = _console.Map,
                        forced = true,
                        traderKind = DefDatabase<TraderKindDef>.GetNamedSilentFail("Caravan_Outlander_Exotic"),
                        points = 1000f
                    };
                    Random rd = new Random();
                    // Delay in ticks, drawn from 0 up to 17,999 (180000/10); the other three
                    // buttons draw from 0 up to 179,999.
                    int i = rd.Next(0, 180000/10);
                    Messages.Message("奢饰品商队将在" + ((i + 59999) / 60000).ToString() + "天内到达", MessageTypeDefOf.NegativeEvent);
                    // The incident queue fires it once, i ticks from now; payment and the cooldown
                    // stamp below happen immediately, not on arrival.
                    Find.Storyteller.incidentQueue.Add(IncidentDefOf.TraderCaravanArrival, Find.TickManager.TicksGame + i, parms);
                    List<Thing> things = _console.Map.listerThings.ThingsOfDef(ThingDefOf.Silver);
                    int numer = 500;
                    // Takes 500 silver from the end of the list backwards: a larger stack is
                    // reduced and ends the charge, a smaller or equal one is destroyed and its
                    // count subtracted. Example: stacks [200, 400] → the 400 stack is destroyed
                    // (100 still owed), then the 200 stack drops to 100. Walking backwards keeps
                    // lower indices valid if destroying removes the stack from this list.
                    for(int i1 = things.Count - 1; i1 >= 0; i1--)
                    {
                        if (numer > 0)
                        {
                            
                            Thing silver = things[i1];
                            if (silver.stackCount > numer)
                            {

                                silver.stackCount -= numer;
                                numer = 0;
                            }
                            else
                            {

                                numer -= silver.stackCount;
                                silver.Destroy(DestroyMode.Vanish);
                            }
                        }
                    }
                    // Stamps the current day for the three-day check; closing right after leaves
                    // no way to order a second caravan from this window.
                    Dialog_time.lastuse_time = GenDate.DaysPassed;
                    preventCameraMotion = true;
                    Close();
                }
                // Same flow as the luxury button, with the combat supplier trader kind, points
                // 1000 and the full 0–179,999 tick delay.
                if (Widgets.ButtonText(new Rect(0, weaponsY, 200, 30), "花500白银召唤武器商队"))
                {
                    IncidentParms parms = new IncidentParms
                    {
                        target = _console.Map,
                        forced = true,
                        traderKind = DefDatabase<TraderKindDef>.GetNamedSilentFail("Orbital_CombatSupplier"),
                        points = 1000f
                    };
                    Random rd = new Random();
                    int i = rd.Next(0, 180000);
                    // Whole days rounded up, e.g. a 150000-tick delay prints 3.
                    Messages.Message("武器商队将在" + ((i + 59999) / 60000).ToString() + "天内到达", MessageTypeDefOf.NegativeEvent);
                    Find.Storyteller.incidentQueue.Add(IncidentDefOf.TraderCaravanArrival, Find.TickManager.TicksGame + i, parms);
                    List<Thing> things = _console.Map.listerThings.ThingsOfDef(ThingDefOf.Silver);
                    int numer = 500;
                    for (int i1 = things.Count - 1; i1 >= 0; i1--)
                    {
                        if (numer > 0)
                        {
                             Thing silver = things[i1];
                            if (silver.stackCount > numer)
                            {

                                silver.stackCount -= numer;
                                numer = 0;
                            }
                            else
                            {

                                numer -= silver.stackCount;
                                silver.Destroy(DestroyMode.Vanish);
                            }
                        }
                    }
                    Dialog_time.lastuse_time = GenDate.DaysPassed;
                    preventCameraMotion = true;
                    Close();
                }
                // Bulk goods caravan; same flow, but with points 10000.
                if (Widgets.ButtonText(new Rect(0, bulkY, 200, 30), "花500白银召唤批发商队"))
                {
                    IncidentParms parms = new IncidentParms
                    {
                        target = _console.Map,
                        forced = true,
                        traderKind = DefDatabase<TraderKindDef>.GetNamedSilentFail("Caravan_Outlander_BulkGoods"),
                        points = 10000f
                    };
                    Random rd = new Random();
                    int i = rd.Next(0, 180000);
                    Messages.Message("批发商队将在" + ((i + 59999) / 60000).ToString() + "天内到达", MessageTypeDefOf.NegativeEvent);
                    Find.Storyteller.incidentQueue.Add(IncidentDefOf.TraderCaravanArrival, Find.TickManager.TicksGame + i, parms);
                    List<Thing> things = _console.Map.listerThings.ThingsOfDef(ThingDefOf.Silver);
                    int numer = 500;
                    for(int i1 = things.Count - 1; i1 >= 0; i1--)
                    {
                        if (numer > 0)
                        {
                             Thing silver = things[i1];
                            if (silver.stackCount > numer)
                            {

                                silver.stackCount -= numer;
                                numer = 0;
                            }
                            else
                            {

                                numer -= silver.stackCount;
                                silver.Destroy(DestroyMode.Vanish);
                            }
                        }
                    }
                    Dialog_time.lastuse_time = GenDate.DaysPassed;
                    preventCameraMotion = true;
                    Close();
                }
                // Slaver caravan; same flow, with points 10000.
                if (Widgets.ButtonText(new Rect(0, slaverY, 200, 30), "花500白银召唤奴隶商队"))
                {
                    IncidentParms parms = new IncidentParms
                    {
                        target = _console.Map,
                        forced = true,
                        traderKind = DefDatabase<TraderKindDef>.GetNamedSilentFail("Caravan_Neolithic_Slaver"),
                        points = 10000f
                    };
                    Random rd = new Random();
                    int i = rd.Next(0, 180000);
                    Messages.Message("奴隶商队将在" + ((i + 59999) / 60000).ToString() + "天内到达", MessageTypeDefOf.NegativeEvent);
                    Find.Storyteller.incidentQueue.Add(IncidentDefOf.TraderCaravanArrival, Find.TickManager.TicksGame + i, parms);
                    List<Thing> things = _console.Map.listerThings.ThingsOfDef(ThingDefOf.Silver);
                    int numer = 500;
                    for(int i1 = things.Count - 1; i1 >= 0; i1--)
                    {
                        if (numer > 0)
                        {
                             Thing silver = things[i1];
                            if (silver.stackCount > numer)
                            {

                                silver.stackCount -= numer;
                                numer = 0;
                            }
                            else
                            {

                                numer -= silver.stackCount;
                                silver.Destroy(DestroyMode.Vanish);
                            }
                        }
                    }
                    Dialog_time.lastuse_time = GenDate.DaysPassed;
                    preventCameraMotion = true;
                    Close();
                }
            }
            else
            {
                // Days left until day lastuse_time + 4, e.g. lastuse_time 10 on day 11 shows 3.
                int remaining =4-GenDate.DaysPassed+ Dialog_time.lastuse_time;
                Widgets.Label(new Rect(0,bulkY,200,30), "召唤商队功能还有" + remaining.ToString() + "天冷却时间");
            }
            // Outside the cooldown branch, so recruiting stays available during cooldown; it
            // replaces this window with Recruitalltrails.
            if (Widgets.ButtonText(new Rect(300, weaponsY, 200, 50), "人才招聘"))
            {
                Find.WindowStack.Add(new Recruitalltrails());
                preventCameraMotion = true;
                Close();
            }

        }
    }
    /// <summary>
    /// Shown instead of the caravan dialog when the map holds under 500 silver; it only displays a
    /// label and is dismissed with the close button.
    /// </summary>
    public class Dialog_Cannot : Window
    {
       
        /// <summary>
        /// 构造方法
        /// </summary>
        public Dialog_Cannot()
        {

            //窗口是否可以拖动
            this.draggable = false;
            //显示关闭按钮
            this.doCloseX = true;
            //窗口大小
            this.windowRect.width = 500;
            this.windowRect.height = 700;
            //暂停游戏，默认根据Building_CommsConsole原版是会暂停的也保留，原版点开可以发送呼叫的界面是暂停的
            this.forcePause = true;
            //窗口打开时允许移动相机
            this.preventCameraMotion = false;

        }
        public override void DoWindowContents(Rect canvas)
        {
           Widgets.Label(new Rect(100,100,300,300), "你没钱再召唤商队了捏");
           
           
        }
    }
}
