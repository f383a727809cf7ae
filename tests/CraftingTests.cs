/*
 * Feeds freshly made products through GenRecipe.PostProcessProduct with a crafter of set skill and
 * checks which ones come back as a new thing of a unique def: a masterwork rifle and a legendary
 * wooden sculpture keep hit points, stuff, quality and author and give one letter, while a lower
 * rifle or an autopistol come back as the same object.
 */
using RimWorld;
using Verse;
using Xunit;

public class CraftingTests
{
    private static Thing Craft(Thing product, string skill, int level, out Pawn crafter)
    {
        var recipe = new RecipeDef { workSkill = DefDatabase<SkillDef>.GetNamed(skill) };
        crafter = Play.Colonist(10, 10);
        crafter.skills.GetSkill(recipe.workSkill).Level = level;
        return GenRecipe.PostProcessProduct(product, recipe, crafter);
    }

    [Fact]
    public void MasterworkGunBecomesItsUniqueDef()
    {
        Play.NewGame();
        Thing gun = ThingMaker.MakeThing(ThingDef.Named("Gun_AssaultRifle"));
        // A set value, so the assert below shows hit points carry over to the new product.
        gun.HitPoints = 77;
        Thing product = Craft(gun, "Crafting", 15, out Pawn crafter);

        Assert.Equal("Gun_AssaultRifle_Unique", product.def.defName);
        Assert.Equal(QualityCategory.Masterwork, product.TryGetComp<CompQuality>().Quality);
        Assert.Equal(77, product.HitPoints);
        Assert.Equal(crafter.Name.ToString(), product.TryGetComp<CompArt>().AuthorName);
        Assert.Same(gun, product.TryGetComp<CompArt>().TaleRef.subject);
        Assert.True(gun.Destroyed);
        Assert.Equal("Masterwork " + product.Label, Assert.Single(Find.LetterStack.letters).label);
    }

    [Fact]
    public void MinifiedLegendarySculptureBecomesTheMinifiedUniqueSculpture()
    {
        Play.NewGame();
        Thing sculpture = ThingMaker.MakeThing(ThingDef.Named("SculptureLarge"), ThingDef.Named("WoodLog"));
        Thing product = Craft(sculpture, "Artistic", 18, out Pawn crafter);

        Thing inner = Assert.IsType<MinifiedThing>(product).InnerThing;
        Assert.Equal("SculptureLarge_Unique", inner.def.defName);
        Assert.Equal("WoodLog", inner.Stuff.defName);
        Assert.Equal(QualityCategory.Legendary, inner.TryGetComp<CompQuality>().Quality);
        Assert.Equal(crafter.Name.ToString(), inner.TryGetComp<CompArt>().AuthorName);
        Assert.Equal("Legendary " + inner.Label, Assert.Single(Find.LetterStack.letters).label);
    }

    [Theory]
    [InlineData("Gun_AssaultRifle", 6)]
    [InlineData("Gun_Autopistol", 15)]
    public void BelowMasterworkOrUnlistedProductComesBackUntouched(string defName, int level)
    {
        Play.NewGame();
        Thing gun = ThingMaker.MakeThing(ThingDef.Named(defName));
        Assert.Same(gun, Craft(gun, "Crafting", level, out _));
        Assert.False(gun.Destroyed);
    }
}
