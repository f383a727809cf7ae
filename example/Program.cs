// Does the game's part: loads the game's data and the mod's Defs, constructs the mod the way the
// game does, and plays a short game on a player home map that reaches each job of the mod.
using System;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;

public static class Program
{
    public static void Main()
    {
        string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        new ClassLibrary1.武器制作mod.weaponmake_class(new ModContentPack(root));
        PlayDataLoader.LoadAllPlayData(Path.Combine(root, "stubs/Data"), Path.Combine(root, "Defs"));
        Current.Game = new Game(40);
        Map map = Find.CurrentMap;

        var console = (Building_CommsConsole)GenSpawn.Spawn(ThingMaker.MakeThing(ThingDef.Named("CommsConsole")), new IntVec3(20, 0, 20), map);
        Pawn crafter = PawnGenerator.GeneratePawn(new PawnGenerationRequest(PawnKindDefOf.Colonist, Faction.OfPlayer, PawnGenerationContext.PlayerStarter));
        GenSpawn.Spawn(crafter, new IntVec3(10, 0, 10), map);
        Thing silver = ThingMaker.MakeThing(ThingDefOf.Silver);
        silver.stackCount = 600;
        GenSpawn.Spawn(silver, new IntVec3(21, 0, 21), map);

        // Crafting: a legendary sculpture comes out as its _Unique counterpart.
        var artistic = new RecipeDef { workSkill = DefDatabase<SkillDef>.GetNamed("Artistic") };
        crafter.skills.GetSkill(artistic.workSkill).Level = 18;
        Thing product = GenRecipe.PostProcessProduct(ThingMaker.MakeThing(ThingDef.Named("SculptureSmall"), ThingDef.Named("WoodLog")), artistic, crafter);
        Thing sculpture = product.GetInnerIfMinified();
        GenSpawn.Spawn(sculpture, new IntVec3(12, 0, 12), map);
        Console.WriteLine("Crafted: " + sculpture.Label + " — " + sculpture.TryGetComp<ClassLibrary1.SculptureFuctionComp>().CompInspectStringExtra());

        // Comms: the luxury call sends the crafter to the console, which opens the caravan dialog.
        ICommunicable call = console.GetCommTargets(crafter).Last();
        Console.WriteLine("Console call: " + call.GetCallLabel());
        call.TryOpenComms(crafter);
        while (!Find.WindowStack.Windows.Any()) Find.TickManager.DoSingleTick();
        Widgets.click = "花500白银召唤奢饰品商队";
        Find.WindowStack.WindowStackOnGUI();
        Console.WriteLine("Silver left: " + map.listerThings.ThingsOfDef(ThingDefOf.Silver).Sum(t => t.stackCount));

        // A day passes: the sculpture's effect runs every 2500 ticks and the caravan arrives.
        for (int i = 0; i < 60000; i++) Find.TickManager.DoSingleTick();
        foreach (Letter letter in Find.LetterStack.letters) Console.WriteLine("Letter: " + letter.label);
        Console.WriteLine("Pawns on the map: " + map.mapPawns.AllPawnsSpawned.Count);
    }
}
