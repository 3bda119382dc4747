using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The campaign, from the star map through planning and the battle to its results, on maps
// the tests lay out (a home and an enemy spawn point; no level layouts exist).
public class CampaignTests : GameTest
{
	// The star map (its main menu tile is behind the genuine-app check) shows the world the
	// player has earned, unlocking it, and a map node of it loads that map for planning.
	[Fact]
	public void StarMapUnlocksTheNextWorldAndItsFirstMapLoadsForPlanning()
	{
		NanoMainLoop loop = PastTraining(worldOpen: false);
		loop.popups.Show(PopupId.mapSelection);

		NanoWorld first = NanoWorld.worlds[1];
		Assert.False(first.IsOpen());
		RunUntil(() => first.IsOpen());
		Assert.True(loop.popups.IsActive(PopupId.mapSelection));
		NewMapNode node = Nodes().Single(n => n.lmap == first.maps[0]);
		Assert.Equal(first.maps.Count, Nodes().Count(n => n.lmap != null && n.lmap.world == first));

		node.MapNodeClicked();

		Assert.True(loop.popups.IsActive(PopupId.gamePlanning));
		Assert.Same(first.maps[0], loop.map.activeMap);
		RunUntil(() => loop.map.MapLoaded() && loop.map.InPlanning());
	}

	// A node past the last map won only tells so; worlds are picked by icon or by sweeping,
	// and a locked world shows what opens it instead of its maps.
	[Fact]
	public void StarMapKeepsLockedMapsClosedAndSweepsBetweenWorlds()
	{
		NanoMainLoop loop = PastTraining(worldOpen: false);
		loop.popups.Show(PopupId.mapSelection);
		RunUntil(() => NanoWorld.worlds[1].IsOpen());
		NanoLevelMap lockedMap = NanoWorld.worlds[1].maps[1];

		Nodes().Single(n => n.lmap == lockedMap).MapNodeClicked();
		Assert.True(loop.popups.IsActive(PopupId.mapSelection));
		Assert.True(loop.infoOverlay.IsActive());
		Assert.NotSame(lockedMap, loop.map.activeMap);

		MapSelection.instance.SweepEndReached(-1);
		Assert.Equal(NanoWorld.worlds[2].Name().ToUpper(), MapSelection.instance.planetNameLabel.text);
		Assert.True(MapSelection.instance.lockedContent.activeSelf);
		Assert.False(MapSelection.instance.mapNodesCollection.gameObject.activeSelf);
		MapSelection.instance.worldIconCollection.GetCollection<WorldIcon>()[0].Clicked();
		Assert.Equal(NanoWorld.worlds[0].Name().ToUpper(), MapSelection.instance.planetNameLabel.text);
		Assert.False(MapSelection.instance.CanProceed(1));
	}

	// An open titan slot in planning leads through the picker and the titan's summary to the
	// loadout; the hack icon likewise to the hack picked.
	[Fact]
	public void PlanningPutsThePickedTitanAndHackIntoTheLoadout()
	{
		NanoMainLoop loop = PastTraining();
		NanoBotModel tank = NanoBotModel.Find(NanoBotModel.Type.tank);
		loop.pdata.HeroUnlocked(tank);
		int hack = 1000 + 10 * (int)HackEffect.bot_speed + 1;
		NanoPart.AddPart(hack, 1);
		Planning(loop);
		InventoryIcon[] slots = PlanningWindow.instance.botsAndBoostsCollection.GetCollection<InventoryIcon>();
		Assert.Null(slots[1].item);

		slots[1].OnPointerClick(null);
		Assert.True(loop.popups.IsActive(PopupId.pickItem));
		PickItem(NanoBotModel.Type.tank).Clicked();
		Assert.True(loop.popups.IsActive(PopupId.summary));
		SummaryPopup.instance.EquipClicked();

		Assert.True(loop.popups.IsActive(PopupId.gamePlanning));
		Assert.Equal(new[] { NanoBotModel.Type.killer, NanoBotModel.Type.tank }, loop.pdata.activeItems.HeroesAsArray().Select(m => m.btype));
		Assert.Same(tank, slots[1].item);
		Assert.False(loop.pdata.MustSelectToActive());

		PlanningWindow.instance.hackCollection.GetFirstObject<PartIcon>().OnPointerClick(null);
		Assert.True(loop.popups.IsActive(PopupId.pickItem));
		PickItemPopup.instance.hackPartCollection.GetCollection<PartIcon>().Single(p => p.partId == hack).OnPointerClick(null);
		SummaryPopup.instance.EquipClicked();
		Assert.Equal(hack, loop.pdata.activeItems.hack);
		Assert.True(loop.popups.IsActive(PopupId.gamePlanning));
	}

	// A titan that another slot already holds is only shown, not put in; and with a slot left
	// open the battle does not start.
	[Fact]
	public void PlanningNeitherTakesATitanTwiceNorDeploysWithAnOpenSlot()
	{
		NanoMainLoop loop = PastTraining();
		loop.pdata.HeroUnlocked(NanoBotModel.Find(NanoBotModel.Type.tank));
		Planning(loop);
		PlanningWindow.instance.botsAndBoostsCollection.GetCollection<InventoryIcon>()[1].OnPointerClick(null);

		PickItem(NanoBotModel.Type.killer).Clicked();
		Assert.True(loop.popups.IsActive(PopupId.summary));
		Assert.False(SummaryPopup.instance.equipControls.activeSelf);
		SummaryPopup.instance.TappedAnywhere();
		PickItemPopup.instance.CloseMeClick();
		Assert.True(loop.popups.IsActive(PopupId.gamePlanning));

		int energy = loop.pdata.energy;
		PlanningWindow.instance.DeployClicked();
		Assert.True(loop.popups.IsActive(PopupId.cannotBeDoneGenericPopup));
		Assert.True(loop.map.InPlanning());
		Assert.Equal(energy, loop.pdata.energy);
	}

	// Deploy starts the battle after the countdown; a titan button drops that titan where
	// the field is touched; once ready, its special (here the tank's EMP, through its look's
	// animation event) is aimed the same way and freezes the enemy bots there. The battle is won
	// when the enemy spawn point falls, and the results award the map's cash and star and open
	// the next map.
	[Fact]
	public void BattleWithATitanIsWonAndItsResultsAwarded()
	{
		NanoMainLoop loop = PastTraining(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 80);
			AddBuilding(field, Building.MainType.weakEnemy, 20, 40, 0);
		});
		NanoBotModel tank = NanoBotModel.Find(NanoBotModel.Type.tank);
		loop.pdata.HeroUnlocked(tank);
		loop.pdata.activeItems.Add(tank);
		NanoLevelMap played = Planning(loop);
		int energy = loop.pdata.energy;
		int cash = loop.pdata.cash;

		PlanningWindow.instance.DeployClicked();
		Assert.Equal(energy - 1, loop.pdata.energy);
		Assert.True(loop.map.AboutToStart());
		RunUntil(() => loop.map.Running());

		InventoryIcon titan = loop.hud.botIconsCollection[2].GetFirstObject<InventoryIcon>();
		Assert.Same(tank, titan.item);
		Play(loop, () => loop.map.SpawnHeroCooldownSeconds() == 0f);
		titan.OnPointerClick(null);
		Assert.True(loop.hud.boostTargetingContainer.activeSelf);
		Touch(loop, new Pos(20, 25));
		NanoBot hero = loop.map.FindHero(tank);
		Assert.NotNull(hero);
		Assert.Equal(new Pos(20, 25), hero.pos);

		InventoryIcon special = loop.hud.botIconsCollection[3].GetFirstObject<InventoryIcon>();
		NanoBot target = null;
		Play(loop, () => hero.IsSpecialReady() && (target = loop.map.nanoBots.FirstOrDefault(b => b.IsBot() && b.isEnemy && b.CanBeFrozen())) != null);
		special.OnPointerClick(null);
		Touch(loop, target.pos);
		Assert.False(hero.IsSpecialReady());
		RunUntil(() => target.IsFrozen(), 5);

		Touch(loop, loop.map.EnemyBuildingPos());
		Play(loop, () => loop.popups.IsActive(PopupId.loot));
		Assert.True(loop.map.record.won);
		Assert.Equal(PlayRecord.RESULT_WON, loop.map.record.endReason);
		Frames(2);
		Assert.Equal(cash + Config.MetaBalance.CashFromMapPlay(played.RewardTier(), 1, false), loop.pdata.cash);
		Assert.Equal(1, played.stars);
		Assert.Equal(played.no + 1, loop.pdata.lastOpenMapNo);
		// The results' animation puts the cash won on the HUD, then opens the team-level catch-up
		// that the battle's XP made due.
		Assert.True(loop.pdata.NeedPlayerLevelCatchup());
		RunUntil(() => loop.metaHud.cashLabel.text == loop.pdata.cash.ToString());
		Assert.True(loop.popups.IsActive(PopupId.playerLevel));
		Frames(60);
		PlayerLevelPopup.instance.DismissClicked();
		Assert.True(loop.popups.IsActive(PopupId.loot));

		LootWindow.instance.StarmapClicked();
		Assert.True(loop.popups.IsActive(PopupId.mapSelection));
		Assert.Equal(played.no + 1, loop.map.activeMap.no);
	}

	// The pause window stops the battle clock and resumes it; abort ends the battle without
	// results, back to the star map.
	[Fact]
	public void PausedBattleResumesOrIsAbortedToTheStarMap()
	{
		NanoMainLoop loop = PastTraining(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 40);
			AddBuilding(field, Building.MainType.weakEnemy, 20, 50, 40);
		});
		NanoLevelMap played = Planning(loop);
		Deploy(loop);

		loop.PauseClicked();
		int turn = loop.map.turn;
		Frames(30);
		Assert.Equal(turn, loop.map.turn);
		PausePopup.instance.ResumeClicked();
		Frames(30);
		Assert.True(loop.map.turn > turn);

		loop.PauseClicked();
		PausePopup.instance.AbortClicked();
		Assert.Equal(PlayRecord.RESULT_ABORT, loop.map.record.endReason);
		Assert.True(loop.popups.IsActive(PopupId.mapSelection));
		Assert.Equal(0, played.stars);
		Assert.Equal(played.no, loop.pdata.lastOpenMapNo);
	}

	// With the home nearly down the battle stops for the last chance; the nuke clears the
	// enemy bots, heals the home and goes on.
	[Fact]
	public void LastChanceNukeClearsTheEnemyBotsAndHealsTheHome()
	{
		NanoMainLoop loop = LosingBattle();
		Play(loop, () => loop.popups.IsActive(PopupId.lastChance));
		Assert.False(loop.map.Running());
		float hp = loop.map.player.home.hpLeft;

		EnginePlayer.FindActive<LastChanceWindow>().Single().PanicClicked();

		Assert.True(loop.map.Running());
		Assert.True(loop.map.player.home.hpLeft > hp);
		Assert.DoesNotContain(loop.map.nanoBots, b => b.IsBot() && b.isEnemy);
		Assert.True(loop.map.OnNukeAftermath());
	}

	// Forfeiting the last chance loses the battle; the lose window hands on to the
	// results, which give no star and leave the map to win.
	[Fact]
	public void ForfeitedBattleIsLostAndItsResultsGiveNoStar()
	{
		NanoMainLoop loop = LosingBattle();
		NanoLevelMap played = loop.map.activeMap;
		Play(loop, () => loop.popups.IsActive(PopupId.lastChance));

		EnginePlayer.FindActive<LastChanceWindow>().Single().ForfeitClicked();

		Assert.True(loop.popups.IsActive(PopupId.lost));
		Assert.Equal(PlayRecord.RESULT_FAIL, loop.map.record.endReason);
		RunUntil(() => loop.popups.IsActive(PopupId.loot));
		Frames(2);
		Assert.False(LootWindow.instance.victoryMainGraphics.activeSelf);
		Assert.Equal(0, played.stars);
		Assert.Equal(played.no, loop.pdata.lastOpenMapNo);
		LootWindow.instance.RestartClicked();
		Assert.True(loop.popups.IsActive(PopupId.gamePlanning));
		Assert.Same(played, loop.map.activeMap);
		Assert.True(loop.map.InPlanning());
	}

	// A map won before is farmed with a ticket: the ticket is spent and the results give the
	// farm's cash without a battle; without a ticket, or on a map not won, it cannot be done.
	[Fact]
	public void FarmTicketWinsAWonMapWithoutABattle()
	{
		NanoMainLoop loop = PastTraining();
		Planning(loop);
		PlanningWindow.instance.FarmClicked();
		Assert.True(loop.popups.IsActive(PopupId.cannotBeDoneGenericPopup));
		NanoLevelMap won = NanoWorld.TrainingWorld().maps[0];
		loop.map.LoadMap(won);
		RunUntil(() => loop.map.InPlanning());
		PlanningWindow.instance.FarmClicked();
		Assert.True(loop.popups.IsActive(PopupId.cannotBeDoneGenericPopup));

		NanoPart.AddPart(NanoPart.Core.farm_ticket, 1);
		loop.map.LoadMap(won);
		int cash = loop.pdata.cash;
		int energy = loop.pdata.energy;
		PlanningWindow.instance.FarmClicked();

		Assert.Equal(0, NanoPart.PartCount(NanoPart.Core.farm_ticket));
		Assert.True(loop.popups.IsActive(PopupId.loot));
		Assert.True(loop.map.record.farmed);
		Frames(2);
		Assert.Equal(cash + Config.MetaBalance.CashFromMapPlay(won.RewardTier(), won.stars, true), loop.pdata.cash);
		Assert.Equal(energy, loop.pdata.energy);
	}

	// Energy and PvP energy refilled (as the HUD's updates refill them) and then left full for
	// hours come back a whole period after the next spend, not at once.
	[Fact]
	public void EnergySpentAfterLongFullComesBackAPeriodLater()
	{
		NanoPlayerData pdata = StartGame().pdata;
		int now = NanoMeta.instance.ServerTimeNow();
		pdata.UseEnergy(now);
		pdata.UsePvpEnergy(now);
		pdata.UpdateEnergies(now + Config.Multiplayer.secondsToReplenishPvpEnergy);
		Assert.True(pdata.HasMaxEnergy() && pdata.HasMaxPvpEnergy());

		now += 36000;
		pdata.UseEnergy(now);
		pdata.UsePvpEnergy(now);
		pdata.UpdateEnergies(now + 1);
		Assert.Equal(Config.MetaBalance.maxEnergy - 1, pdata.energy);
		Assert.Equal(Config.Multiplayer.maxPvpEnergy - 1, pdata.pvpEnergy);
	}

	// A battle that the home, without bots, loses to a tough enemy's cloud.
	static NanoMainLoop LosingBattle()
	{
		NanoMainLoop loop = PastTraining(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 0);
			AddBuilding(field, Building.MainType.toughEnemy, 20, 28, 150);
		});
		Planning(loop);
		Deploy(loop);
		return loop;
	}

	// The planning of the first world's first map, its map loaded.
	static NanoLevelMap Planning(NanoMainLoop loop)
	{
		NanoLevelMap lmap = NanoWorld.worlds[1].maps[0];
		loop.map.LoadMap(lmap);
		RunUntil(() => loop.map.MapLoaded() && loop.map.InPlanning());
		Assert.True(loop.popups.IsActive(PopupId.gamePlanning));
		return lmap;
	}

	static SubtitledItem PickItem(NanoBotModel.Type type)
	{
		return PickItemPopup.instance.itemCollection.GetCollection<SubtitledItem>()
			.Single(i => i.inventoryIconCollection.GetFirstObject<InventoryIcon>().item.btype == type);
	}

	static NewMapNode[] Nodes()
	{
		return MapSelection.instance.mapNodesCollection.GetCollection<NewMapNode>();
	}
}
