/*
 * Checks NanoPart's part numbers and crafting: numbers built by GearNo decode back to their level
 * and slot, and Craft makes a part only when both ingredients are held in full, then uses them up.
 */
using Xunit;

public class NanoPartTests {
	[Fact]
	public void GearNumbersRoundTrip() {
		// elite slots 1-5, basic bot slots 11-15, drops 21-25
		int[] slots = { 1, 2, 3, 4, 5, 11, 12, 13, 14, 15, 21, 22, 23, 24, 25 };
		foreach (int slot in slots) {
			for (int level = 1; level <= NanoPart.LAST_TIER; level++) {
				int partNo = NanoPart.GearNo(level, slot);
				Assert.True(NanoPart.IsGear(partNo), "gear " + partNo);
				Assert.False(NanoPart.IsHack(partNo));
				Assert.Equal(level, NanoPart.GearLevel(partNo));
				Assert.Equal(slot, NanoPart.BonusNo(partNo));
			}
		}
		Assert.True(NanoPart.Exists(Config.Chest.initialForcedPart));
		Assert.False(NanoPart.IsGear((int)NanoPart.Core.daily_tokens));
		// The empty hack is not gear, so its level reads 0.
		Assert.Equal(0, NanoPart.GearLevel(NanoPart.emptyHack));
	}

	[Fact]
	public void CraftTakesTheIngredients() {
		// Reset first, so that the counts below start from zero.
		NanoPart.DoReset();
		int partNo = NanoPart.GearNo(3, 2);
		NanoPart.CraftNeed recipe = NanoPart.Recipe(partNo);
		Assert.True(recipe.partCountA > 0 && recipe.partCountB > 0);
		NanoPart.AddPart(recipe.partNoA, recipe.partCountA);
		NanoPart.AddPart(recipe.partNoB, recipe.partCountB - 1);
		// Ingredient B is one short, so Craft leaves everything unchanged.
		Assert.False(NanoPart.CanBeCraftedRightNow(partNo));
		NanoPart.Craft(partNo);
		Assert.Equal(0, NanoPart.PartCount(partNo));

		NanoPart.AddPart(recipe.partNoB, 1);
		NanoPart.Craft(partNo);
		Assert.Equal(1, NanoPart.PartCount(partNo));
		Assert.Equal(0, NanoPart.PartCount(recipe.partNoA));
		Assert.Equal(0, NanoPart.PartCount(recipe.partNoB));
	}
}
