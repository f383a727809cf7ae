// The game's part for the tests: the mod is constructed and the data loaded once, as the game
// does at start, and each test plays its own new game on a 40×40 player home map.
using System;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;

public static class Play
{
    private static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Play).Assembly.Location), "../../../.."));

    static Play()
    {
        new ClassLibrary1.武器制作mod.weaponmake_class(new ModContentPack(Root));
        PlayDataLoader.LoadAllPlayData(Path.Combine(Root, "stubs/Data"), Path.Combine(Root, "Defs"));
    }

    public static void NewGame()
    {
        Current.Game = new Game(40);
        Messages.shown.Clear();
        Widgets.typing.Clear();
        Widgets.click = null;
    }

    public static T Spawn<T>(string defName, int x, int z) where T : Thing =>
        (T)GenSpawn.Spawn(ThingMaker.MakeThing(ThingDef.Named(defName)), new IntVec3(x, 0, z), Find.CurrentMap);

    public static Pawn Colonist(int x, int z) =>
        (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(new PawnGenerationRequest(PawnKindDefOf.Colonist, Faction.OfPlayer, PawnGenerationContext.PlayerStarter)), new IntVec3(x, 0, z), Find.CurrentMap);

    public static void Silver(int count) => Spawn<Thing>("Silver", 30, 30).stackCount = count;

    public static int SilverOnMap() => Find.CurrentMap.listerThings.ThingsOfDef(ThingDefOf.Silver).Sum(t => t.stackCount);

    public static void Ticks(int count)
    {
        for (int i = 0; i < count; i++) Find.TickManager.DoSingleTick();
    }

    /// <summary>One GUI frame in which the button with this caption is pressed.</summary>
    public static void Click(string caption)
    {
        Widgets.click = caption;
        Find.WindowStack.WindowStackOnGUI();
    }
}
