/*
 * Checks that starting the game constructs the mod. The mod must have added a transpiler on
 * crafting's product post-processing and a postfix on the comms console's targets.
 */
using System.Linq;
using ClassLibrary1;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;

public class ModStartTests
{
    [Fact]
    public void ConstructingTheModPatchesCraftingAndTheCommsConsole()
    {
        Play.NewGame();
        Patches crafting = Harmony.GetPatchInfo(AccessTools.Method(typeof(GenRecipe), "PostProcessProduct"));
        Patches console = Harmony.GetPatchInfo(AccessTools.Method(typeof(Building_CommsConsole), "GetCommTargets"));
        Assert.Contains(crafting.Transpilers, p => p.owner == "weaponmake.武器制作mod");
        Assert.Contains(console.Postfixes, p => p.owner == "weaponmake.武器制作mod");

        var comms = Play.Spawn<Building_CommsConsole>("CommsConsole", 20, 20);
        // The postfix's trader is expected as the last comms target.
        Assert.IsType<call_TraderKindBase_Luxury>(comms.GetCommTargets(Play.Colonist(10, 10)).Last());
    }
}
