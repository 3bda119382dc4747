using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Titan missions, their loot chests, warp and the arena season's end. Behind the
// genuine-app check, so each starts from the window the job starts from.
public class ModesTests : GameTest
{
	// A mission row's setup opens the setup window; a titan placed there meets the power asked,
	// the start spends the mission's cash, and the running mission's timer is skipped for tokens.
	[Fact]
	public void MissionIsSetUpStartedForCashAndItsTimerSkippedForTokens()
	{
		NanoMainLoop loop = MissionsShown();
		TitanMissionRow row = Row();
		TitanMission mission = row.mission;
		int cash = loop.pdata.cash, tokens = loop.pdata.tokens;

		row.SetupClicked();
		Assert.True(loop.popups.IsActive(PopupId.titanMissionSetup));
		TitanMissionSetupWindow setup = TitanMissionSetupWindow.instance;
		setup.IconDropped(0, setup.heroIcons[0].item);
		setup.StartClicked();

		Assert.True(loop.popups.IsActive(PopupId.titanMissions));
		Assert.Equal(TitanMission.State.progress, mission.state);
		Assert.Equal(cash - mission.cost, loop.pdata.cash);
		Assert.Single(row.titansOnMission.GetCollection<InventoryIcon>());
		int skipCost = Config.MetaBalance.TokenCostOfTimeJumpForMission(mission.GetTimeLeft(NanoMeta.instance.ServerTimeNow()));
		row.SkipTimerClicked();
		ConfirmGenericPopup.instance.ConfirmClicked();
		Frames(1);

		Assert.Equal(tokens - skipCost, loop.pdata.tokens);
		Assert.Equal(TitanMission.State.completed, mission.state);
		Assert.True(row.completedStateContainer.activeSelf);
	}

	// A mission does not start before its titans meet the power asked, nor without the cash.
	[Fact]
	public void MissionStartsNeitherWithoutTitansNorWithoutCash()
	{
		NanoMainLoop loop = MissionsShown();
		TitanMission mission = Row().mission;
		Row().SetupClicked();
		TitanMissionSetupWindow setup = TitanMissionSetupWindow.instance;

		setup.StartClicked();
		Assert.True(loop.popups.IsActive(PopupId.genericPopup));
		GenericPopup.instance.CloseMeClick();
		Frames(10);
		setup.IconDropped(0, setup.heroIcons[0].item);
		Assert.True(loop.pdata.UseCash(loop.pdata.cash - mission.cost + 1));
		setup.StartClicked();

		Assert.True(loop.popups.IsActive(PopupId.outOfCash));
		Assert.Equal(TitanMission.State.fresh, mission.state);
		Assert.Equal(mission.cost - 1, loop.pdata.cash);
	}

	// A running mission's timer is not skipped without the tokens it costs.
	[Fact]
	public void MissionTimerIsNotSkippedWithoutTokens()
	{
		NanoMainLoop loop = MissionsShown();
		TitanMissionRow row = StartedMission();
		Assert.True(loop.pdata.UseTokens(loop.pdata.tokens));

		row.SkipTimerClicked();
		ConfirmGenericPopup.instance.ConfirmClicked();

		Assert.True(loop.popups.IsActive(PopupId.outOfTokens));
		Assert.Equal(TitanMission.State.progress, row.mission.state);
		Assert.True(row.mission.GetTimeLeft(NanoMeta.instance.ServerTimeNow()) > 0);
	}

	// A fresh mission above the free-discard cost is replaced by a new one for a token.
	[Fact]
	public void FreshMissionIsRecreatedForAToken()
	{
		NanoMainLoop loop = MissionsShown();
		TitanMissionRow row = Row();
		Assert.True(row.mission.cost > Config.MetaBalance.freeToDiscardCostLimit);
		int tokens = loop.pdata.tokens;
		NanoBotModel.HeroRole role = row.mission.bonusRole;

		row.DiscardClicked();
		ConfirmGenericPopup.instance.ConfirmClicked();
		Frames(30);

		Assert.Equal(tokens - Config.MetaBalance.recreateMissionCost, loop.pdata.tokens);
		Assert.Equal(1, loop.pdata.titanMissionsDiscarded);
		// Not the same mission again: at level 1 with one variant, another bonus role.
		Assert.NotEqual(role, row.mission.bonusRole);
		Assert.Equal(TitanMission.State.fresh, row.mission.state);
		Assert.True(row.freshStateContainer.activeSelf);
	}

	// A completed mission's chest opens on the mission's planet; each of its shots at a target
	// claims one item of the chest, and leaving closes the chest and puts a new mission in its place.
	[Fact]
	public void CompletedMissionsChestIsOpenedByShootingItsTargets()
	{
		NanoMainLoop loop = MissionsShown();
		TitanMissionRow row = CompletedMission();
		TitanMission mission = row.mission;
		int cash = loop.pdata.cash, tokens = loop.pdata.tokens;

		row.CollectClicked();
		HiddenButton[] targets = Targets();
		Assert.Equal("mission-alphacentauri", Application.loadedLevelName);
		Assert.Equal(LootChest.CHEST_SIZE, targets.Length);
		foreach (HiddenButton target in targets.Take(mission.shots))
			target.Clicked();
		RunUntil(() => LootChest.opened.visuallyPicked.Count == mission.shots);

		// The chest's first items, in the order picked: cash, tokens and parts are the player's.
		ChestItem[] picked = LootChest.opened.contents.Take(mission.shots).ToArray();
		Assert.True(loop.pdata.cash >= cash + picked.Where(c => c.ltype == ChestItem.Type.part && c.partNo == 1).Sum(c => c.count));
		Assert.True(loop.pdata.tokens >= tokens + picked.Where(c => c.ltype == ChestItem.Type.part && c.partNo == 50).Sum(c => c.count));
		Assert.All(picked.Where(c => NanoPart.IsGear(c.partNo)), c => Assert.True(NanoPart.PartCount(c.partNo) > 0));
		Frames(40);
		Assert.Equal("0", TitanMissionCombatWindow.instance.shotsLeftLabel.text);
		TitanMissionCombatWindow.instance.ExitClicked();
		Frames(1);
		Assert.True(loop.popups.IsActive(PopupId.titanMissions));
		Assert.False(LootChest.HasOpen());
		Assert.Equal(1, loop.pdata.titanMissionsFinished);
		Assert.Equal(TitanMission.State.fresh, mission.state);
	}

	// The first mission's chest forces its part in and puts its jackpot on a cash item (paid
	// in tokens), whatever its shuffle.
	[Fact]
	public void FirstMissionsChestPutsItsJackpotOnCash()
	{
		NanoMainLoop loop = MissionsShown();
		TitanMission mission = Row().mission;
		for (int i = 0; i < 30; i++) {
			LootChest chest = LootChest.GetNewChest(mission, loop.pdata);
			Assert.Contains(chest.contents, c => c.lrarity == ChestItem.Rarity.jackpot && c.partNo == 50);
			chest.Close();
		}
	}

	// Nanopaste shot from a chest is the player's: in the save, and in the part inventory, where
	// a tap tells what it is; the next start's load turns it into cash.
	[Fact]
	public void ChestNanopasteIsSavedAndListed()
	{
		NanoMainLoop loop = MissionsShown();
		CompletedMission().CollectClicked();
		HiddenButton[] targets = Targets();
		ChestItem paste = ChestItem.Final(LootChest.opened, ChestItem.Type.paste, false);
		LootChest.opened.contents[0] = paste;
		targets[0].Clicked();
		RunUntil(() => LootChest.opened.visuallyPicked.Count == 1);
		TitanMissionCombatWindow.instance.ExitClicked();
		Save(loop);
		Assert.Equal(paste.count, Server("save-" + NanoMeta.instance.playerId)["save"]["pdata"]["parts"]["5"].GetValue<int>());

		loop.popups.Show(PopupId.partInventory);
		Frames(10);
		PartInventoryPopup.instance.partCollection.GetCollection<PartIcon>().Single(p => p.partId == paste.partNo).OnPointerClick(null);
		Frames(10);
		Assert.Equal(LS.ToMyUpper(NanoPart.Name(paste.partNo)), loop.infoOverlay.partTitle.text);

		int cash = loop.pdata.cash;
		loop = Restart();
		Assert.Equal(0, NanoPart.PartCount(paste.partNo));
		Assert.Equal(cash + 50 * paste.count, loop.pdata.cash);
	}

	// With the shots spent, a target offers more for tokens, and a chest left open is opened
	// again from the main menu's missions tile with its picks kept.
	[Fact]
	public void MoreShotsAreBoughtForTokensAndAnOpenChestIsReturnedTo()
	{
		NanoMainLoop loop = MissionsShown();
		TitanMissionRow row = CompletedMission();
		row.CollectClicked();
		HiddenButton[] targets = Targets();
		foreach (HiddenButton target in targets.Take(3))
			target.Clicked();
		RunUntil(() => LootChest.opened.visuallyPicked.Count == 3);
		int tokens = loop.pdata.tokens;
		int cost = Config.MetaBalance.TokenCostOfExtraMissionShots(LootChest.opened.level, LootChest.opened.PicksToAdd());

		targets[3].Clicked();
		Assert.True(loop.popups.IsActive(PopupId.genericConfirmPopup));
		ConfirmGenericPopup.instance.ConfirmClicked();
		Assert.Equal(tokens - cost, loop.pdata.tokens);
		Assert.Equal(6, LootChest.opened.maxPicks);
		targets[3].Clicked();
		RunUntil(() => LootChest.opened.visuallyPicked.Count == 4);

		loop.popups.Show(PopupId.mainMenu);
		EnginePlayer.FindActive<TitanMissionsTile>().Single().Clicked();
		Assert.True(loop.popups.IsActive(PopupId.titanMissionCombat));
		Targets();
		Assert.Equal(LootChest.CHEST_SIZE - 4, EnginePlayer.FindActive<TitanMissionMapRoot>().Single().positions.Count(p => p.activeSelf));
	}

	// The warp opens on its entry screen with full lives; its map is played in warp, where a
	// win earns shards and moves the run on to a further map; closing the run pays its reward and
	// starts the wait for the next one.
	[Fact]
	public void WarpRunWinsShardsAndClosingPaysItsReward()
	{
		NanoMainLoop loop = PastTraining(Field);
		loop.popups.Show(PopupId.warpEntry);
		Frames(10);
		Assert.True(loop.pdata.WarpOpen());
		Assert.Equal(Config.MetaBalance.warpMaxLives.ToString(), WarpEntryScreen.instance.livesLeft.text);
		int mapNo = loop.pdata.warpCurrentMapNo;

		WarpEntryScreen.instance.PlanClicked();
		RunUntil(() => loop.map.MapLoaded() && loop.map.InPlanning());
		Assert.True(loop.map.inWarp);
		Assert.Equal(mapNo, loop.map.activeMap.no);
		Attack(loop, new Pos(20, 40));
		Assert.True(loop.map.record.won);
		RunUntil(() => loop.popups.IsActive(PopupId.loot) && loop.pdata.warpMapsWonThisTime == 1);
		int shards = loop.pdata.warpShardsGained;
		Assert.True(shards > 0);
		Assert.True(loop.pdata.warpCurrentMapNo > mapNo);
		LootWindow.instance.NextClicked();
		Frames(10);
		Assert.True(loop.popups.IsActive(PopupId.warpEntry));
		int cash = loop.pdata.cash;
		WarpEntryScreen.instance.CloseWarpClicked();
		ConfirmGenericPopup.instance.ConfirmClicked();

		Assert.True(loop.popups.IsActive(PopupId.newUnlock));
		Assert.Equal(cash + Config.MetaBalance.WarpCashReward(shards), loop.pdata.cash);
		Assert.False(loop.pdata.WarpOpen());
		Assert.Equal(Config.MetaBalance.warpClosedTime, loop.pdata.SecondsToWarpOpen(NanoMeta.instance.ServerTimeNow()));
	}

	// The main menu's warp tile stays locked until the first world's last map is won, then
	// opens the warp's entry screen.
	[Fact]
	public void WarpTileOpensTheWarpOnceTheFirstWorldIsWon()
	{
		NanoMainLoop loop = PastTraining();
		loop.popups.Show(PopupId.mainMenu);
		EnginePlayer.FindActive<WarpTile>().Single().Clicked();
		Assert.True(loop.popups.IsActive(PopupId.genericPopup));

		NanoWorld first = NanoWorld.worlds[1];
		loop.pdata.WinMap(first, first.maps.Last(), 1, false);
		loop.popups.Hide();
		Frames(10);
		loop.popups.Show(PopupId.mainMenu);
		EnginePlayer.FindActive<WarpTile>().Single().Clicked();

		Assert.Equal(PopupId.warpEntry, loop.popups.ActiveId());
		Assert.True(loop.pdata.WarpOpen());
	}

	// A closed warp is opened before its time for tokens, as many as the wait left asks.
	[Fact]
	public void ClosedWarpIsOpenedEarlyForTokens()
	{
		NanoMainLoop loop = PastTraining();
		loop.pdata.CloseWarp(NanoMeta.instance.ServerTimeNow());
		loop.popups.Show(PopupId.warpEntry);
		Frames(10);
		Assert.True(WarpEntryScreen.instance.warpClosedContent.activeSelf);
		int tokens = loop.pdata.tokens;
		int cost = Config.MetaBalance.TokenCostOfTimeJump(loop.pdata.SecondsToWarpOpen(NanoMeta.instance.ServerTimeNow()));

		WarpEntryScreen.instance.OpenClicked();
		ConfirmGenericPopup.instance.ConfirmClicked();

		Assert.Equal(tokens - cost, loop.pdata.tokens);
		Assert.True(loop.pdata.WarpOpen());
		Assert.True(WarpEntryScreen.instance.normalContent.activeSelf);
	}

	// When the arena shows after the player's season has ended, its rewards for the bracket
	// reached are awarded and the season is marked claimed, so a later start awards nothing again.
	[Fact]
	public void EndedSeasonsRewardsAreAwardedOnceWhenTheArenaShows()
	{
		NanoMainLoop loop = InPool(-60);
		int cash = loop.pdata.cash, tokens = loop.pdata.tokens, rank = loop.pdata.pvpRank;

		loop.popups.Show(PopupId.pvpArena);
		Frames(2);

		Assert.True(loop.popups.IsActive(PopupId.pvpSeasonEnd));
		Assert.Equal(tokens + Config.Multiplayer.SeasonTokenReward(0, rank), loop.pdata.tokens);
		Assert.Equal(cash + Config.Multiplayer.SeasonCashReward(0, rank), loop.pdata.cash);
		Assert.Equal(rank + 1, loop.pdata.pvpRank);
		Assert.False(loop.pvp.SeasonToClaim());
		((PvpSeasonEndPopup)loop.popups.activePopup).ClaimClicked();
		Save(loop);
		tokens = loop.pdata.tokens;

		loop = StartGame();
		RunUntil(() => loop.popups.ActiveId() == PopupId.none && !loop.pvp.NeedBackendOps() && !NanoMeta.instance.Busy());
		loop.popups.Show(PopupId.pvpArena);
		Frames(2);
		Assert.True(loop.popups.IsActive(PopupId.pvpArena));
		Assert.Equal(tokens, loop.pdata.tokens);
	}

	// While the season runs, the arena counts down to its end and awards nothing.
	[Fact]
	public void RunningSeasonCountsDownAndAwardsNothing()
	{
		NanoMainLoop loop = InPool(3600);
		int tokens = loop.pdata.tokens;

		loop.popups.Show(PopupId.pvpArena);
		Frames(2);

		Assert.True(loop.popups.IsActive(PopupId.pvpArena));
		Assert.True(loop.pvp.HasPool());
		Assert.InRange(loop.pvp.SecondsToPoolEnd(), 3500, 3600);
		Assert.Equal(tokens, loop.pdata.tokens);
	}

	// A player with the arena open (three titans) in a season pool of one, the player, ending
	// endsIn seconds from now; started anew once the backend holds that pool, with the arena's
	// requests answered.
	static NanoMainLoop InPool(int endsIn)
	{
		NanoMainLoop loop = PastTraining();
		loop.pdata.HeroUnlocked(NanoBotModel.Find(NanoBotModel.Type.tank));
		loop.pdata.HeroUnlocked(NanoBotModel.Find(NanoBotModel.Type.harvester));
		Save(loop);
		string pid = NanoMeta.instance.playerId;
		EditServer("players", players => players[pid]["poolId"] = "pool");
		File.WriteAllText(ServerFile("pools"), new JsonObject { ["pool"] = new JsonObject {
			["end"] = NanoMeta.instance.ServerTimeNow() + endsIn, ["rank"] = 1, ["players"] = new JsonObject { [pid] = 10 } } }.ToJsonString());
		loop = StartGame();
		RunUntil(() => loop.popups.ActiveId() == PopupId.none && !loop.pvp.NeedBackendOps() && !NanoMeta.instance.Busy());
		return loop;
	}

	// No map layouts exist: every map scene gets a home with a strong bot cloud and one enemy
	// spawn point without bots.
	static void Field(Transform field)
	{
		AddBuilding(field, Building.MainType.playerHome, 20, 8, 80);
		AddBuilding(field, Building.MainType.weakEnemy, 20, 40, 0);
	}

	// Past training, the killer titan is the one unlocked elite: one mission, two slots locked.
	static NanoMainLoop MissionsShown()
	{
		NanoMainLoop loop = PastTraining();
		loop.popups.Show(PopupId.titanMissions);
		Frames(10);
		return loop;
	}

	static TitanMissionRow Row()
	{
		return EnginePlayer.FindActive<TitanMissionRow>().Single(r => r.mission != null);
	}

	// The mission started with the killer.
	static TitanMissionRow StartedMission()
	{
		TitanMissionRow row = Row();
		row.SetupClicked();
		TitanMissionSetupWindow.instance.IconDropped(0, NanoBotModel.Find(NanoBotModel.Type.killer));
		TitanMissionSetupWindow.instance.StartClicked();
		return row;
	}

	// The mission started and its timer skipped.
	static TitanMissionRow CompletedMission()
	{
		TitanMissionRow row = StartedMission();
		row.SkipTimerClicked();
		ConfirmGenericPopup.instance.ConfirmClicked();
		Frames(10);
		return row;
	}

	// The mission's planet loaded and its camera intro played: its end puts the hidden buttons over
	// the targets.
	static HiddenButton[] Targets()
	{
		RunUntil(() => EnginePlayer.FindActive<HiddenButton>().Any());
		return EnginePlayer.FindActive<HiddenButton>().ToArray();
	}
}
