/*
 * Shows a scrollable hiring window where the player types skill levels and toggles trait degrees.
 * The order is priced at 80 silver per skill level and 500 per trait. On confirm, the window takes
 * that silver from the first player-home map and passes the cost to Generate_Colonists. That
 * method draws a random delay from the price and schedules one of two outcomes. If the delay is
 * short enough, a generated colonist with the chosen traits and typed skills walks in at a map
 * edge; otherwise a failure letter arrives later. The inputs array is read both while drawing and
 * when the delayed colonist is built.
 */
using HarmonyLib;
using HugsLib;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Text = Verse.Text;

namespace ClassLibrary1
{
    public class Recruitalltrails : Window
    {
        /// <summary>
        /// Traits built from the toggled flags on confirm, then handed to Generate_Colonists for
        /// the new colonist.
        /// </summary>
        private List<Trait> chooseallTraits = new List<Trait>();
        private Vector2 scrollPos;
        /// <summary>
        /// One text entry per SkillDef in DefDatabase order; index i matches allSkills[i] here, in
        /// the cost loop and in the delayed colonist callback.
        /// </summary>
        private string[] inputs;//记录输入的框
        /// <summary>
        /// One flag per trait degree, flattened across every TraitDef's degreeDatas in DefDatabase
        /// order; drawing and confirming walk that same order so indexes line up.
        /// </summary>
        private bool[] choosen = new bool[0];//记录选择的特性
        public Recruitalltrails()
        {
            doCloseX = true;
            preventCameraMotion = false;
            forcePause = true;
            draggable = false;
            // Counts every degree of every trait so choosen gets one slot per trait button.
            int i = 0;
            foreach ( TraitDef j in DefDatabase<TraitDef>.AllDefsListForReading)
            {
                foreach (TraitDegreeData k in j.degreeDatas)
                {
                    i++;
                }
            }
            choosen = new bool[i];//记录特性
            for (int k=0;k<i;k++)//初始化
            {
                choosen[k] = false;
            }
            int deffsum = DefDatabase<SkillDef>.AllDefsListForReading.Count;
            inputs = new string[deffsum];//技能

        }
        public override Vector2 InitialSize => new Vector2(800, 700);
        public override void DoWindowContents(Rect inRect)
        {
            List<SkillDef> allSkills = DefDatabase<SkillDef>.AllDefsListForReading;//技能
            List<TraitDef> alltraits = DefDatabase<TraitDef>.AllDefsListForReading;//特性
            Vector2 labelpos = new Vector2(0, 50);//标签位置
            int pay = 0;//花费金额
            // Total button count, used only to size the scroll area.
            int traitsum = 0;//特性总个数
            //初始化滚动控件
            foreach(TraitDef i in alltraits)
            {
                if (i.degreeDatas != null && i.degreeDatas.Count > 0)
                {
                    foreach (var j in i.degreeDatas)
                        traitsum++;
                }
                else traitsum++;
            }
            // Content height adds 100 per seven trait buttons on top of 350 for the skill area,
            // with integer division: 140 degrees give 140 / 7 * 100 + 350 = 2350.
            Widgets.BeginScrollView(inRect, ref scrollPos, new Rect(0, 0, 700, traitsum / 7 * 100 + 350), true);
            for (int i = 0; i < allSkills.Count; i++)
            {
                Widgets.Label(new Rect(labelpos.x, labelpos.y, 30, 60), allSkills[i].label);
                inputs[i] = Widgets.TextField(new Rect(labelpos.x + 50, labelpos.y, 80, 30), inputs[i]);
                // Keeps only digits, so no minus sign can be typed; an empty box leaves that skill
                // as generated.
                inputs[i] = new string(inputs[i].Where(char.IsDigit).ToArray());
                if (inputs[i] != "")
                {
                    // The parsed value is capped at 20, the top skill level; digits too many for an
                    // int count as over it.
                    int currentValue = int.TryParse(inputs[i], out int parsed) ? parsed : int.MaxValue;
                    if (currentValue < 0) inputs[i] = "0";
                    else if (currentValue > 20) inputs[i] = "20";
                }
                // Three skill boxes per row: x goes 0, 150, 300, then 450 passes 400 and wraps to
                // a row 60 lower.
                labelpos.x += 150;
                if (labelpos.x > 400)
                {
                    labelpos.x = 0;
                    labelpos.y += 60;
                }
            }
            //以下为特性选择
            labelpos.x = 0;
            labelpos.y = 350;
            Widgets.Label(new Rect(50, 300, 200, 30), "以下为特性选择,请注意如果条件太苛刻的话有可能会招募失败");
            // Index into choosen, advanced once per drawn button so it follows the flattened
            // degree order.
            int cur_traits = 0;
            for (int k=0;k<alltraits.Count;k++)
            {
                
                if (alltraits[k].degreeDatas != null && alltraits[k].degreeDatas.Count > 0)
                {
                    foreach (var i in alltraits[k].degreeDatas)
                    {
                        Color originalColor = GUI.color;
                        // A selected degree is tinted green, and the prior color is restored right
                        // after so later widgets keep it.
                        GUI.color = choosen[cur_traits] == true ? Color.green : originalColor;
                        if (Widgets.ButtonText(new Rect(labelpos.x, labelpos.y, 80, 30), i.label, true, true, true))
                        {
                            choosen[cur_traits] = !choosen[cur_traits];
                        }
                        GUI.color = originalColor;
                        // Five trait buttons per row: x goes 0, 110, 220, 330, 440, then 550
                        // passes 500 and wraps.
                        labelpos.x += 110;
                        if (labelpos.x > 500)
                        {
                            labelpos.x = 0;
                            labelpos.y += 60;
                        }
                        cur_traits++;
                    }
                    
                }
                else
                {
                    Color originalColor = GUI.color;
                    GUI.color = choosen[cur_traits] == true ? Color.green : originalColor;
                    if (Widgets.ButtonText(new Rect(labelpos.x, labelpos.y, 80, 30), alltraits[cur_traits].degreeDatas[0].label, true, true, true))
                    {
                        choosen[cur_traits] = !choosen[cur_traits];
                    }
                    GUI.color = originalColor;
                    cur_traits++;
                    labelpos.x += 110;
                    if (labelpos.x > 500)
                    {
                        labelpos.x = 0;
                        labelpos.y += 60;
                    }
                }
            }
            Widgets.EndScrollView();
            //计算费用
            foreach (var i in inputs)
            {
                if (i != null && i != "")
                {
                    // The cost is recomputed from the current inputs every frame.
                    pay += int.Parse(i) * 80;
                }
            }
            
            foreach (var i in choosen)
            {
                // Example: skills typed as 10 and 5 plus two traits cost (10 + 5) * 80 + 2 * 500 =
                // 2200.
                if (i == true) pay += 500;
            }

            Widgets.Label(new Rect(600, 200, 30, 300), "本次招聘人才需要花费" + pay.ToString() + "两白银");
            if (Widgets.ButtonText(new Rect(600, 600, 100, 100), "招聘", true, true, true))
            {
                Map map = Find.Maps.FirstOrDefault((Map m) => m.IsPlayerHome);
                // Only silver listed on that one map counts toward what the player has.
                List<Thing> silverThings = map.listerThings.ThingsOfDef(ThingDefOf.Silver);
                int playerWealth = 0;
                for (int i = 0; i < silverThings.Count; i++)
                {
                    playerWealth += silverThings[i].stackCount;
                }

                // The silver total must cover the cost; less is refused with a message.
                if (playerWealth >= pay)
                {
                    cur_traits = 0;
                    // Turns each set flag back into a Trait of that degree, walking degrees in the
                    // order the buttons were drawn.
                    foreach (TraitDef i in alltraits)
                    {
                        foreach (var j in i.degreeDatas)
                        {
                            if (choosen[cur_traits])
                            {
                                Trait addtrail = new Trait(DefDatabase<TraitDef>.GetNamed(i.defName), j.degree, false);
                                chooseallTraits.Add(addtrail);
                            }
                            cur_traits++;
                        }
                    }
                    // The outcome is scheduled before payment, while pay still holds the full cost
                    // that drives the delay.
                    Generate_Colonists(allSkills, chooseallTraits,pay);
                    //支付花费
                    for (int i = silverThings.Count - 1; i >= 0; i--)
                    {
                        // Takes silver from the last stack backwards, shrinking a stack that
                        // covers the rest or destroying one that doesn't. Example: cost 700 with
                        // stacks 500 and 300: the 300 stack is destroyed leaving 400, then the 500
                        // stack drops to 100.
                        if (pay <= 0) break;
                        Thing silver = silverThings[i];
                        if (silver.stackCount > pay)
                        {
                            silver.stackCount -= pay;
                            pay = 0;
                        }
                        else
                        {
                            pay -= silver.stackCount;
                            silver.Destroy(DestroyMode.Vanish);
                        }
                    }
                }
                else Messages.Message("银子不够", MessageTypeDefOf.ThreatBig);
                // The window closes after confirm whether or not the player could pay.
                preventCameraMotion = true;
                Close();
            }
        }
        /// <summary>
        /// Nothing happens on the map right away; the HugsLib scheduler runs the chosen callback
        /// after the drawn number of ticks.
        /// </summary>
        public void Generate_Colonists(List<SkillDef> allSkills, List<Trait> allTraits,int price )
        {
            
            // The delay is uniform from 0 up to but excluding price * 60 ticks, so a dearer order
            // waits longer on average.
            int time = new System.Random().Next(0, price * 60);
            Log.Message(time.ToString());
            Verse.Messages.Message(time.ToString(), RimWorld.MessageTypeDefOf.PositiveEvent, true);
            // Succeeds only when the delay is under 300000 ticks, five 60000-tick days. A price up
            // to 5000 always succeeds because 5000 * 60 = 300000 is excluded; at 6000 the range
            // reaches 360000, so about one draw in six fails.
            if ((time / 60000) < 5) {
                Action newcolonist = () =>
                {
                    Verse.Map map = Verse.Find.Maps.FirstOrDefault((Verse.Map m) => m.IsPlayerHome);
                    PawnGenerationRequest request = new PawnGenerationRequest(PawnKindDefOf.Colonist,Faction.OfPlayer,PawnGenerationContext.PlayerStarter,null,false,false,false,true,false,1f,false,true,false,true,true,false,false,false,false);
                    Pawn newColonist = PawnGenerator.GeneratePawn(request);
                    // Copies the list first because RemoveTrait changes the list being walked;
                    // afterwards only the chosen traits are added.
                    List<Trait> oldTraits = new List<Trait>(newColonist.story.traits.allTraits);//对原有特性进行删除
                    foreach(Trait i in oldTraits)
                    {
                        newColonist.story.traits.RemoveTrait(i);//移除
                    }
                    foreach (Trait i in allTraits)
                    {
                        newColonist.story.traits.GainTrait(i);
                    }
                    // Reads the window's inputs at the time the callback runs.
                    for (int i = 0; i < allSkills.Count; i++)
                    {
                        if (inputs[i] != null && inputs[i] != "")
                        {
                            newColonist.skills.GetSkill(allSkills[i]).Level = int.Parse(inputs[i]);
                        }
                    }
                    IntVec3 spawnCell = new IntVec3();
                    // Tries up to 100 random edge cells for a walkable one; if none is found, the
                    // last cell tried is used.
                    for(int k = 0;k < 100; k++)
                    {
                        spawnCell = CellFinder.RandomEdgeCell(map);
                        if (spawnCell.Walkable(map)) break;
                    }
                    GenSpawn.Spawn(newColonist, spawnCell, map);
                    Find.LetterStack.ReceiveLetter(newColonist.Name?.ToString() + "前来应聘", newColonist.Name?.ToString() + "收到了您的招聘信息前来应聘,他的价值为" + newColonist.MarketValue.ToString(), LetterDefOf.PositiveEvent, new LookTargets(newColonist));
                };
                HugsLibController.Instance.TickDelayScheduler.ScheduleCallback(newcolonist, time, null, false);
            }
            else
            {
                Action failrecruit = () =>
                {
                    Find.LetterStack.ReceiveLetter("招募失败", "很遗憾，广播信息发出许久无人应聘，顺道一提,聘金不退，您的银子都打水漂了捏。", LetterDefOf.NegativeEvent);
                };
                // The failure letter comes after 0 to 360000 ticks, and the silver has already
                // been taken.
                int failtime = new System.Random().Next(0, 360000);
                HugsLibController.Instance.TickDelayScheduler.ScheduleCallback(failrecruit, failtime);
            }
        }
    }

}
