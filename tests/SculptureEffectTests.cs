/*
 * Drives each sculpture effect through ticks of a fresh game and checks what it does to plants,
 * colonists or power. Sculpture forces an effect number on a wooden unique sculpture before
 * spawning it, at (12, 12) by default, and ClosedRoom walls it in. The last test saves and reloads
 * the game to check the stored effect and the caravan cooldown.
 */
using System.IO;
using System.Linq;
using ClassLibrary1;
using RimWorld;
using Verse;
using Xunit;

public class SculptureEffectTests
{
    /// <summary>A spawned unique sculpture with its effect set, as if it had rolled it.</summary>
    private static ThingWithComps Sculpture(string defName, int effect, int x = 12, int z = 12)
    {
        // WoodLog is passed as the stuff the sculpture is made of.
        var sculpture = (ThingWithComps)ThingMaker.MakeThing(ThingDef.Named(defName), ThingDef.Named("WoodLog"));
        var comp = sculpture.GetComp<SculptureFuctionComp>();
        comp.fuction = effect;
        // Initialize runs again after fuction is set and before spawning, so the comp's setup uses
        // the forced effect.
        comp.Initialize(comp.props);
        return (ThingWithComps)GenSpawn.Spawn(sculpture, new IntVec3(x, 0, z), Find.CurrentMap);
    }

    /// <summary>Walls around the 5×5 cells from (11, 11) to (15, 15).</summary>
    private static void ClosedRoom()
    {
        // Range(10, 7) yields 10 to 16, so walls sit on rows and columns 10 and 16. Distinct drops
        // the corner cells that two tuples both produce, so no cell gets two walls.
        foreach (var (x, z) in Enumerable.Range(10, 7).SelectMany(i => new[] { (i, 10), (i, 16), (10, i), (16, i) }).Distinct())
            Play.Spawn<Thing>("Wall", x, z);
    }

    [Fact]
    public void PlantGrowthEffectGrowsPlantsInRadius()
    {
        Play.NewGame();
        var plant = Play.Spawn<Plant>("PlantPotato", 14, 12);
        plant.Growth = 0.5f;
        Sculpture("SculptureSmall_Unique", 0);
        Play.Ticks(2500);
        // The potato two cells east of the sculpture goes from 0.5 to 0.6 growth after 2500 ticks,
        // checked to three decimals.
        Assert.Equal(0.6f, plant.Growth, 3);
    }

    [Fact]
    public void InspirationEffectInspiresColonistsInRadius()
    {
        Play.NewGame();
        Pawn colonist = Play.Colonist(14, 14);
        Sculpture("SculptureGrand_Unique", 1);
        // Waits up to 100 rounds of 2500 ticks and stops as soon as an inspiration appears, so the
        // test does not rely on a single round.
        for (int i = 0; i < 100 && colonist.Inspiration == null; i++) Play.Ticks(2500);
        Assert.NotNull(colonist.Inspiration);
    }

    [Fact]
    public void MoodEffectGivesTheAuraMemoryWithBeautyOffset()
    {
        Play.NewGame();
        Pawn colonist = Play.Colonist(14, 14);
        Sculpture("SculptureGrand_Unique", 2);
        Play.Ticks(2500);
        Assert.Equal(4, colonist.needs.mood.thoughts.memories.Memories.Single(m => m.def.defName == "StatueAuraBuff").moodOffset);
    }

    [Theory]
    [InlineData(3, "StatueAura_RestBoost")]
    [InlineData(4, "StatueAura_WorkBoost")]
    public void RoomEffectGivesHediffInClosedRoomUntilTheSculptureIsGone(int effect, string hediff)
    {
        Play.NewGame();
        ClosedRoom();
        Pawn colonist = Play.Colonist(14, 14);
        ThingWithComps sculpture = Sculpture("SculptureSmall_Unique", effect);
        Play.Ticks(5000);
        // After 5000 ticks inside the room, the effect's hediff is expected at full severity 1.
        Assert.Equal(1f, colonist.health.hediffSet.hediffs.Single(h => h.def.defName == hediff).Severity, 3);

        sculpture.Destroy();
        Play.Ticks(60);
        Assert.Empty(colonist.health.hediffSet.hediffs);
    }

    [Theory]
    [InlineData(3)]
    [InlineData(4)]
    public void RoomEffectEndsWhenThePawnLeavesTheMap(int effect)
    {
        Play.NewGame();
        ClosedRoom();
        Pawn colonist = Play.Colonist(14, 14);
        Sculpture("SculptureSmall_Unique", effect);
        Play.Ticks(2500);
        colonist.DeSpawn();
        // The game goes on ticking a pawn that travels with a caravan.
        for (int i = 0; i < 60; i++)
        {
            Play.Ticks(1);
            colonist.Tick();
        }
        Assert.Empty(colonist.health.hediffSet.hediffs);
    }

    [Fact]
    public void RoomEffectGivesNothingOutdoors()
    {
        Play.NewGame();
        Pawn colonist = Play.Colonist(14, 14);
        Sculpture("SculptureSmall_Unique", 3);
        Play.Ticks(2500);
        // Without walls there is no closed room around the sculpture, so effect 3 must add no
        // hediff.
        Assert.Empty(colonist.health.hediffSet.hediffs);
    }

    [Fact]
    public void PowerEffectOutputsTheBeauty()
    {
        Play.NewGame();
        ThingWithComps sculpture = Sculpture("SculptureLarge_Unique", 5);
        Play.Ticks(2500);
        // The large sculpture is expected to output 200 power after one round of 2500 ticks.
        Assert.Equal(200f, sculpture.GetComp<CompPowerTrader>().PowerOutput);
    }

    [Fact]
    public void SaveAndLoadKeepTheRolledEffectAndTheCaravanCooldown()
    {
        Play.NewGame();
        Sculpture("SculptureSmall_Unique", 4);
        // A nonzero cooldown is set so that its survival across save and load can be seen.
        Dialog_time.lastuse_time = 2;
        string path = Path.GetTempFileName();
        GameDataSaveLoader.SaveGame(path);
        GameDataSaveLoader.LoadGame(path);

        Thing loaded = Find.CurrentMap.listerThings.AllThings.Single(t => t.def.defName == "SculptureSmall_Unique");
        Assert.Equal(4, loaded.TryGetComp<SculptureFuctionComp>().fuction);
        Assert.EndsWith("快速工作", loaded.Label);
        Assert.Equal(2, Dialog_time.lastuse_time);
    }
}
