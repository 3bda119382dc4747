/*
 * Titan levels, gear, crafting, skills, recycling and the team level, each checked through its
 * windows. Every test starts from StartPastTraining and most open the inventory with
 * OpenInventory. From there the test calls the windows' click handlers directly and lets Frames
 * play the animations before it checks the active popup and the player data. GearSlot picks the
 * slot a test works on from the titan's gear table for its current level. ShowGear and GearLabel
 * reach that slot's icon as the first child of the inventory details' part container. Part counts
 * in NanoPart, cash and tokens in loop.pdata, and the window singletons are shared by every step
 * of a test.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Titans, their gear and skills, the part inventory and the team level. These windows sit
// behind the genuine-app check, so each test starts from the window its job starts from.
public class TitanTests : GameTest
{
	// A player past the training maps with the first planet open (as the star map opens it) and the
	// team level caught up, started anew; the main menu has popped itself.
	static NanoMainLoop StartPastTraining()
	{
		// The save is built in this order: past the training maps, then the first planet opened at
		// the backend's clock, then the team level caught up, so the test itself decides when a
		// catch-up is pending.
		return StartWithSave(pdata => {
			pdata.SkipTutorial();
			pdata.UnlockNewWorld(NanoMeta.instance.ServerTimeNow());
			pdata.CatchUpPlayerLevel();
		});
	}

	// The inventory as its main-menu tile opens it, on the titan the tile picked.
	static NanoBotModel OpenInventory(NanoMainLoop loop)
	{
		// Opened with the main menu as the window to return to; the model returned is whatever the
		// inventory selected, which the first test asserts is an elite titan at level 1.
		Inventory.instance.Activate(PopupId.mainMenu, false, null);
		Frames(10);
		Assert.Equal(PopupId.inventory, loop.popups.ActiveId());
		return Inventory.instance.selected;
	}

	// The equip window, as a tap on the inventory's gear slot opens it.
	static void ShowGear(int slot)
	{
		// The click handler is called with a null event, as no pointer is involved; the frames let
		// the equip window open before the caller checks it.
		Inventory.instance.details.partContainers[slot].transform.GetChild(0).GetComponent<PartIcon>().OnPointerClick(null);
		Frames(10);
	}

	// The first gear slot of the titan's level that holds skill gear, or plain gear.
	static int GearSlot(NanoBotModel model, bool skill)
	{
		// Scans slots 0 to PARTS - 1 and takes the first whose gear for the current level is gear
		// at all and whose bonus class is or isn't skill as asked; First throws if no slot
		// matches. For example, if slot 0 held skill gear and slot 2 the first plain gear,
		// GearSlot(model, true) is 0 and GearSlot(model, false) is 2.
		return Enumerable.Range(0, NanoBotModel.PARTS).First(i => NanoPart.IsGear(model.GearToSlot(model.level, i))
			&& (NanoPart.BonusClass(model.GearToSlot(model.level, i)) == NanoPart.Bonus.skill) == skill);
	}

	[Fact]
	public void TitanWithAllItsGearRisesALevel()
	{
		NanoMainLoop loop = StartPastTraining();
		NanoBotModel titan = OpenInventory(loop);
		Assert.True(titan.Elite() && titan.level == 1);
		// Each slot is fitted directly with its level's gear, without the equip window, so no
		// parts have to be in stock.
		for (int i = 0; i < NanoBotModel.PARTS; i++)
			titan.Equip(i, titan.GearToSlot(titan.level, i), loop.pdata.MaxBotLevel());
		// The gear raised the team level (as EquipPopup.EquipClicked tells the player data).
		loop.pdata.PartEquipped();
		Assert.True(loop.pdata.NeedPlayerLevelCatchup());

		// The upgrade plays over frames: the level and the label are only checked after 35 of
		// them.
		Inventory.instance.details.UpgradeClicked();
		Frames(35);

		Assert.Equal(2, titan.level);
		Assert.Equal("2", Inventory.instance.details.xpLevelLabel.text);
		// At the new level every slot starts empty again, shown as 0 in fittedParts.
		Assert.All(titan.fittedParts, part => Assert.Equal(0, part));
		// A second later the team level is offered for catch-up over the inventory.
		Assert.Equal(PopupId.inventory, loop.popups.ActiveId());
		// The catch-up window opens over the inventory, which stays on the stack beneath it.
		Frames(35);
		Assert.Equal(PopupId.playerLevel, loop.popups.ActiveId());
		Assert.True(loop.popups.ActiveOnStack(PopupId.inventory));
	}

	// The chip's skill point is a titan's alone: the nanobots' chip shows what it is.
	[Fact]
	public void OnlyATitansChipPromisesASkillPoint()
	{
		NanoMainLoop loop = StartPastTraining();
		NanoBotModel titan = OpenInventory(loop);
		// The label a titan's chip should show: the skill bonus formatted with "+1", upper-cased
		// as the icon shows it.
		string skillPoint = LS.ToMyUpper(LS.Format("part.bonus.skill", "+1"));
		Assert.Equal(skillPoint, GearLabel(GearSlot(titan, true)));

		// The basic nanobot model's chip slot is found the same way, but its label is the part's
		// own description.
		Inventory.instance.SelectItem(NanoBotModel.basicModel);
		int chip = GearSlot(NanoBotModel.basicModel, true);
		Assert.Equal(LS.ToMyUpper(NanoPart.Description(NanoBotModel.basicModel.GearToSlot(NanoBotModel.basicModel.level, chip))), GearLabel(chip));
		Assert.NotEqual(skillPoint, GearLabel(chip));
	}

	// What the inventory's gear slot says its gear gives.
	static string GearLabel(int slot)
	{
		return Inventory.instance.details.partContainers[slot].transform.GetChild(0).GetComponent<PartIcon>().upgradeBonusText.text;
	}

	[Fact]
	public void TitanMissingGearCannotRise()
	{
		NanoMainLoop loop = StartPastTraining();
		NanoBotModel titan = OpenInventory(loop);

		// No gear is fitted at level 1, so the upgrade is refused with the cannot-upgrade popup
		// instead of a level.
		Inventory.instance.details.UpgradeClicked();
		Frames(60);

		Assert.Equal(1, titan.level);
		Assert.Equal(PopupId.cannotBeDoneGenericPopup, loop.popups.ActiveId());
		Assert.Equal(LS.ToMyUpper(LS.Get("w.inventory.title.cannot_upgrade")), CannotBeDoneGenericPopup.instance.titleLabel.text);
	}

	[Fact]
	public void SkillPointGoesIntoTheChosenSkill()
	{
		NanoMainLoop loop = StartPastTraining();
		NanoBotModel titan = OpenInventory(loop);
		// Raising the level directly gives exactly one unspent skill point, which the popup then
		// shows as "1".
		titan.RaiseLevel();
		Assert.Equal(1, titan.UnassignedSkillPoints());
		int before = titan.skillLevel[1];

		Inventory.instance.details.SkillsClicked();
		Frames(10);
		Assert.Equal(PopupId.skillsPopup, loop.popups.ActiveId());
		Assert.Equal("1", SkillsPopup.instance.skillPointsLabel.text);
		SkillsPopup.instance.skillRows[1].UpgradeClicked();

		Assert.Equal(before + 1, titan.skillLevel[1]);
		Assert.Equal(0, titan.UnassignedSkillPoints());
		Assert.Equal("0", SkillsPopup.instance.skillPointsLabel.text);
		// Spending the point marks the save as lazy rather than writing at once.
		Assert.True(loop.meta.lazySave);
		SkillsPopup.instance.CloseMeClick();
		Frames(10);
		Assert.Equal(PopupId.inventory, loop.popups.ActiveId());
	}

	[Fact]
	public void SkillIsNotRaisedWithoutAPointOrPastTwoAboveTheLowest()
	{
		NanoMainLoop loop = StartPastTraining();
		NanoBotModel titan = OpenInventory(loop);
		Inventory.instance.details.SkillsClicked();
		Frames(10);
		HeroSkillRow row = SkillsPopup.instance.skillRows[1];
		// A copy of the levels, so a refused click can be checked as having changed nothing.
		int[] levels = titan.skillLevel.ToArray();

		Assert.Equal(0, titan.UnassignedSkillPoints());
		row.UpgradeClicked();
		Assert.Equal(levels, titan.skillLevel);
		// With no point to spend, the row's refusal names the titan upgrade it needs.
		Assert.Equal(LS.ToMyUpper(LS.Format("w.skills.text.requires_bot_upgrade")), row.failedLabel.text);

		// Points to spend, but the skill already two above the lowest one.
		titan.RaiseLevel();
		titan.RaiseLevel();
		titan.RaiseLevel();
		// Three raises give points to spend; the skill is then set two above the lowest level as
		// computed before this assignment.
		titan.skillLevel[1] = titan.skillLevel.Min() + 2;
		levels = titan.skillLevel.ToArray();
		Assert.True(titan.UnassignedSkillPoints() > 0);
		row.UpgradeClicked();
		Assert.Equal(levels, titan.skillLevel);
		Assert.Equal(LS.ToMyUpper(LS.Format("w.skills.text.requires_other_upgrade")), row.failedLabel.text);
	}

	[Fact]
	public void PartIsCraftedFromItsIngredientsAndEquipped()
	{
		NanoMainLoop loop = StartPastTraining();
		NanoBotModel titan = OpenInventory(loop);
		int slot = GearSlot(titan, false);
		int part = titan.GearToSlot(titan.level, slot);
		NanoPart.CraftNeed recipe = NanoPart.Recipe(part);
		// Exactly the count the recipe wants of its first ingredient, so a successful craft leaves
		// none of it.
		NanoPart.AddPart(recipe.partNoA, recipe.partCountA);
		int cash = loop.pdata.cash;

		ShowGear(slot);
		Assert.Equal(PopupId.equipPopup, loop.popups.ActiveId());
		Assert.True(EquipPopup.instance.craftButton.gameObject.activeSelf);
		EquipPopup.instance.CraftClicked();
		// Crafting costs cash at once and turns the ingredients into one copy of the part.
		Assert.Equal(cash - Config.MetaBalance.CraftCost(part), loop.pdata.cash);
		Assert.Equal(1, NanoPart.PartCount(part));
		Assert.Equal(0, NanoPart.PartCount(recipe.partNoA));
		// The craft plays for 90 frames before the equip button appears.
		Frames(90);
		Assert.True(EquipPopup.instance.equipButton.gameObject.activeSelf);

		// Equipping takes the crafted copy out of stock and returns to the inventory.
		EquipPopup.instance.EquipClicked();
		Frames(10);
		Assert.Equal(part, titan.fittedParts[slot]);
		Assert.Equal(0, NanoPart.PartCount(part));
		Assert.Equal(PopupId.inventory, loop.popups.ActiveId());
	}

	[Fact]
	public void SkillGearOpensTheSkillsBeforeTheInventoryShowsIt()
	{
		NanoMainLoop loop = StartPastTraining();
		NanoBotModel titan = OpenInventory(loop);
		int slot = GearSlot(titan, true);
		// One copy of the skill gear is enough to equip it without crafting.
		NanoPart.AddPart(titan.GearToSlot(titan.level, slot), 1);
		ShowGear(slot);

		EquipPopup.instance.EquipClicked();
		Frames(10);
		// Skill gear opens the skills popup for the same titan first; the part is already fitted
		// when it shows.
		Assert.Equal(PopupId.skillsPopup, loop.popups.ActiveId());
		Assert.Equal(titan, SkillsPopup.instance.bot);
		Assert.Equal(titan.GearToSlot(titan.level, slot), titan.fittedParts[slot]);
		SkillsPopup.instance.CloseMeClick();
		Frames(10);
		Assert.Equal(PopupId.inventory, loop.popups.ActiveId());
		// The inventory then plays the equip and, a second on, offers the team level the gear raised.
		Frames(30);
		Assert.Equal(PopupId.playerLevel, loop.popups.ActiveId());
	}

	[Fact]
	public void CraftShortOfCashGoesOnOnceTokensCoverIt()
	{
		NanoMainLoop loop = StartPastTraining();
		NanoBotModel titan = OpenInventory(loop);
		int slot = GearSlot(titan, false);
		int part = titan.GearToSlot(titan.level, slot);
		NanoPart.CraftNeed recipe = NanoPart.Recipe(part);
		NanoPart.AddPart(recipe.partNoA, recipe.partCountA);
		// All cash is spent, so the craft below is short by the whole craft cost.
		loop.pdata.UseCash(loop.pdata.cash);
		int tokens = loop.pdata.tokens;
		ShowGear(slot);

		EquipPopup.instance.CraftClicked();
		Frames(10);
		Assert.Equal(PopupId.outOfCash, loop.popups.ActiveId());
		Assert.Equal(0, NanoPart.PartCount(part));
		// Tokens pay for the missing cash, priced by the craft cost and the last open map, and the
		// craft goes on: cash stays at 0 and the part is made.
		OutOfCashPopup.instance.UseTokensClicked();

		Assert.Equal(1, NanoPart.PartCount(part));
		Assert.Equal(tokens - Config.MetaBalance.TokenCostOfMissingCash(Config.MetaBalance.CraftCost(part), loop.pdata.lastOpenMapNo), loop.pdata.tokens);
		Assert.Equal(0, loop.pdata.cash);
		Assert.Equal(PopupId.equipPopup, loop.popups.ActiveId());
	}

	[Fact]
	public void CraftWithoutIngredientsIsRefusedAndTheirDropMapsAreShown()
	{
		NanoMainLoop loop = StartPastTraining();
		NanoBotModel titan = OpenInventory(loop);
		int slot = GearSlot(titan, false);
		int part = titan.GearToSlot(titan.level, slot);
		int cash = loop.pdata.cash;
		ShowGear(slot);

		// With no ingredients the craft is refused by a generic popup, with no part made and no
		// cash taken.
		EquipPopup.instance.CraftClicked();
		Frames(10);
		Assert.Equal(PopupId.genericPopup, loop.popups.ActiveId());
		Assert.Equal(0, NanoPart.PartCount(part));
		Assert.Equal(cash, loop.pdata.cash);
		GenericPopup.instance.CloseMeClick();
		Frames(10);
		Assert.Equal(PopupId.equipPopup, loop.popups.ActiveId());

		// The ingredient, tapped: the maps that drop it, and the count the recipe wants.
		PartIcon ingredient = EquipPopup.instance.ingredientAIconCollection.GetFirstObject<PartIcon>();
		// The ingredient icon is the recipe's first ingredient; tapping it makes that part the
		// main part of the equip window.
		int drop = NanoPart.Recipe(part).partNoA;
		Assert.Equal(drop, ingredient.partId);
		ingredient.OnPointerClick(null);
		Frames(40);
		Assert.Equal(drop, EquipPopup.instance.mainPartIconCollection.GetFirstObject<PartIcon>().partId);
		Assert.True(EquipPopup.instance.howToFindContainer.activeSelf);
		Assert.True(EquipPopup.instance.mapNodeCollection.GetCount() > 0);
		// The window also shows where the ingredient drops and the count the recipe wants of it.
		Assert.Equal(NanoPart.Recipe(part).partCountA, EquipPopup.instance.wantedPartCount);
		// Its breadcrumb leads back to the gear.
		EquipPopup.instance.navPartsCollections[0].GetFirstObject<PartIcon>().OnPointerClick(null);
		Frames(40);
		Assert.Equal(part, EquipPopup.instance.mainPartIconCollection.GetFirstObject<PartIcon>().partId);
	}

	[Fact]
	public void RecyclingGearPaysMetalAndTheLastCopyLeavesTheList()
	{
		NanoMainLoop loop = StartPastTraining();
		OpenInventory(loop);
		// Two copies, so the first recycle leaves one in the list and the second removes it.
		int gear = NanoPart.GearNo(2, 3);
		NanoPart.AddPart(gear, 2);
		// A part that is not gear, for the last step, where a tap only shows its info.
		NanoPart.AddPart((int)NanoPart.Core.farm_ticket, 1);
		Inventory.instance.details.PartInventoryClicked();
		Frames(10);
		Assert.Equal(PopupId.partInventory, loop.popups.ActiveId());
		PartIcon icon = PartInventoryPopup.instance.partCollection.GetCollection<PartIcon>().Single(p => p.partId == gear);
		Assert.Equal("2", icon.countLabel.text);
		int cash = loop.pdata.cash;
		// Metal per recycled copy; it is paid into cash, so two recycles add twice this amount.
		int metal = Config.MetaBalance.MetalFromRecycle(gear);

		icon.OnPointerClick(null);
		Frames(10);
		Assert.Equal(PopupId.summary, loop.popups.ActiveId());
		Assert.True(SummaryPopup.instance.recycleControls.activeSelf);
		SummaryPopup.instance.RecycleClicked();
		Frames(10);
		Assert.Equal(PopupId.genericConfirmPopup, loop.popups.ActiveId());
		// Each recycle needs the confirm popup; the summary stays open while copies remain.
		ConfirmGenericPopup.instance.ConfirmClicked();
		Frames(10);
		Assert.Equal(cash + metal, loop.pdata.cash);
		Assert.Equal(1, NanoPart.PartCount(gear));
		Assert.Equal(PopupId.summary, loop.popups.ActiveId());

		SummaryPopup.instance.RecycleClicked();
		Frames(10);
		ConfirmGenericPopup.instance.ConfirmClicked();
		Frames(10);
		Assert.Equal(cash + 2 * metal, loop.pdata.cash);
		Assert.Equal(0, NanoPart.PartCount(gear));
		// With the last copy gone, the summary closes back to the part inventory, which no longer
		// lists the gear.
		Assert.Equal(PopupId.partInventory, loop.popups.ActiveId());
		Assert.DoesNotContain(PartInventoryPopup.instance.partCollection.GetCollection<PartIcon>(), p => p.partId == gear);
		// Other parts are not recycled: a tap tells what they are.
		PartInventoryPopup.instance.partCollection.GetCollection<PartIcon>().First(p => !NanoPart.IsGear(p.partId)).OnPointerClick(null);
		Frames(10);
		Assert.Equal(PopupId.partInventory, loop.popups.ActiveId());
		Assert.True(loop.infoOverlay.gameObject.activeSelf);
	}

	[Fact]
	public void TeamLevelCatchUpPaysOnceAfterItsPause()
	{
		NanoMainLoop loop = StartPastTraining();
		// Exactly the XP for the next team level, so one catch-up is pending.
		loop.pdata.AddXp(Config.MetaBalance.XpToNextLevel(loop.pdata.PlayerLevel()));
		Assert.True(loop.pdata.NeedPlayerLevelCatchup());
		int tokens = loop.pdata.tokens;
		// The reward is priced from the level before the catch-up, as the popup shows it.
		int reward = Config.MetaBalance.TokensFromNewLevel(loop.pdata.PlayerLevel());

		loop.metaHud.TeamLevelClicked();
		Frames(10);
		Assert.Equal(PopupId.playerLevel, loop.popups.ActiveId());
		Assert.True(PlayerLevelPopup.instance.newLevelIndicator.activeSelf);
		Assert.Equal(reward.ToString(), PlayerLevelPopup.instance.newLevelTokenRewardLabel.text);
		// A tap within two seconds of opening is ignored.
		PlayerLevelPopup.instance.DismissClicked();
		Frames(10);
		Assert.Equal(PopupId.playerLevel, loop.popups.ActiveId());
		Assert.Equal(tokens, loop.pdata.tokens);
		// After the wait, a dismiss pays the reward once, clears the pending catch-up and closes
		// the popup.
		Frames(60);
		PlayerLevelPopup.instance.DismissClicked();
		Frames(10);
		Assert.Equal(tokens + reward, loop.pdata.tokens);
		Assert.False(loop.pdata.NeedPlayerLevelCatchup());
		Assert.False(loop.popups.HasActive());

		// Opened again: the XP still needed, no reward.
		loop.metaHud.TeamLevelClicked();
		Frames(10);
		Assert.False(PlayerLevelPopup.instance.newLevelIndicator.activeSelf);
		// Opened again with nothing pending, it only shows the current XP against the XP the next
		// level needs.
		Assert.Equal(LS.Format("w.playerlevel.text.need_X_of_Y", loop.pdata.playerXp, Config.MetaBalance.XpToNextLevel(loop.pdata.PlayerLevel())),
			PlayerLevelPopup.instance.xpNeedLabel.text);
	}

	[Fact]
	public void UnlockNoticeShowsTheTitanThenOffersTheLevelCatchUp()
	{
		NanoMainLoop loop = StartPastTraining();
		OpenInventory(loop);
		loop.pdata.AddXp(Config.MetaBalance.XpToNextLevel(loop.pdata.PlayerLevel()));
		// The last model in the list is the titan the notice is about.
		NanoBotModel titan = NanoBotModel.models.Last();

		TitanUnlockedPopup.Activate(titan);
		Frames(10);
		Assert.Equal(PopupId.titanUnlockedPopup, loop.popups.ActiveId());
		Assert.True(TitanUnlockedPopup.instance.blueprintContent.activeSelf);
		Assert.Equal(titan, TitanUnlockedPopup.instance.iconCollection.GetFirstObject<InventoryIcon>().item);
		// A part unlocked meanwhile does not replace the titan shown.
		TitanUnlockedPopup.Activate(NanoPart.GearNo(3, 1));
		Assert.True(TitanUnlockedPopup.instance.blueprintContent.activeSelf);

		// The XP added above leaves a catch-up pending, so dismissing the notice opens the team
		// level over the inventory.
		TitanUnlockedPopup.instance.DismissClicked();
		Frames(10);
		Assert.Equal(PopupId.playerLevel, loop.popups.ActiveId());
		Assert.True(loop.popups.ActiveOnStack(PopupId.inventory));
	}
}
