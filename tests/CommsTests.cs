/*
 * Plays the comms console through scripted input: each test starts a new game with set silver,
 * sends a colonist to the console, waits for the window that opens, then clicks captions and types
 * into fields through Widgets, and checks silver on the map, open windows, letters and messages.
 */
using System.IO;
using System.Linq;
using ClassLibrary1;
using RimWorld;
using Verse;
using Xunit;

public class CommsTests
{
    /// <summary>A colonist picks the luxury call at the console, walks there and uses it.</summary>
    private static Window UseLuxuryCall(int silver)
    {
        Play.NewGame();
        Play.Silver(silver);
        var console = Play.Spawn<Building_CommsConsole>("CommsConsole", 20, 20);
        Pawn colonist = Play.Colonist(10, 10);
        console.GetCommTargets(colonist).Last().TryOpenComms(colonist);
        Assert.Same(console, colonist.CurJob.targetA);
        // Ticks one at a time, up to 100, until a window opens; Assert.Single then fails on none
        // or several.
        for (int i = 0; i < 100 && !Find.WindowStack.Windows.Any(); i++) Play.Ticks(1);
        return Assert.Single(Find.WindowStack.Windows);
    }

    [Fact]
    public void CaravanOrderTakesSilverSetsCooldownAndTheCaravanArrives()
    {
        var dialog = Assert.IsType<Dialog_communications>(UseLuxuryCall(600));
        Play.Click("花500白银召唤奢饰品商队");
        Assert.Equal(100, Play.SilverOnMap());
        Assert.Empty(Find.WindowStack.Windows);
        // Saving and loading between order and arrival makes the caravan depend on the queued
        // incident surviving the round trip.
        string path = Path.GetTempFileName();
        GameDataSaveLoader.SaveGame(path);
        GameDataSaveLoader.LoadGame(path);
        Play.Ticks(18000);
        Assert.Contains(Find.LetterStack.letters, l => l.label == "Caravan: Caravan_Outlander_Exotic");

        // The closed dialog is put back and drawn one frame so its labels land in Widgets.drawn.
        Find.WindowStack.Add(dialog);
        Find.WindowStack.WindowStackOnGUI();
        Assert.Contains("召唤商队功能还有4天冷却时间", Widgets.drawn);
        Assert.DoesNotContain("花500白银召唤奢饰品商队", Widgets.drawn);
    }

    [Fact]
    public void TooLittleSilverOpensDialogCannot()
    {
        Assert.IsType<Dialog_Cannot>(UseLuxuryCall(400));
    }

    [Fact]
    public void HiringTakesThePriceAndTheColonistArrivesWithTypedSkillsAndPickedTrait()
    {
        UseLuxuryCall(3000);
        Play.Click("人才招聘");
        // Field 0 gets "5x" and field 1 "25"; the asserts below expect Shooting 5 and Melee 20.
        Widgets.typing[0] = "5x";
        Widgets.typing[1] = "25";
        Play.Click("hard worker");
        Assert.Contains("本次招聘人才需要花费2500两白银", Widgets.drawn);
        Play.Click("招聘");
        // 3000 less the 2500 shown leaves 500.
        Assert.Equal(500, Play.SilverOnMap());
        Play.Ticks(150000);

        Letter letter = Find.LetterStack.letters.Single(l => l.label.EndsWith("前来应聘"));
        var hired = (Pawn)letter.lookTargets.thing;
        Assert.Equal(5, hired.skills.GetSkill(DefDatabase<SkillDef>.GetNamed("Shooting")).Level);
        Assert.Equal(20, hired.skills.GetSkill(DefDatabase<SkillDef>.GetNamed("Melee")).Level);
        Trait trait = Assert.Single(hired.story.traits.allTraits);
        Assert.Equal(("Industriousness", 1), (trait.def.defName, trait.Degree));
        Assert.True(hired.Spawned);
    }

    [Fact]
    public void HiringWithTooLittleSilverTakesNothing()
    {
        UseLuxuryCall(600);
        Play.Click("人才招聘");
        // With 600 silver and two traits picked, the hire is expected to take nothing and close
        // the window.
        Play.Click("hard worker");
        Play.Click("iron-willed");
        Play.Click("招聘");
        Assert.Contains("银子不够", Messages.shown);
        Assert.Equal(600, Play.SilverOnMap());
        Assert.Empty(Find.WindowStack.Windows);
    }
}
