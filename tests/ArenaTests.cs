using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The arena. Behind the genuine-app check, so each starts from the arena window. The
// backend offers as targets the defenses that other players saved, so a test first makes another
// player (a start with no player id kept on the device) who sets up a defense.
public class ArenaTests : GameTest
{
	static readonly Pos Spawn = new Pos(20, 40);
	static readonly Pos Titan = new Pos(34, 54);

	// No map layouts exist: every map scene gets a home with a strong bot cloud, one enemy spawn
	// point without bots, and a defending titan's deploy point that drops only when bots come near.
	static void Arena(Transform field)
	{
		Place<Building>(field, 20, 8, b => { b.buildingType = Building.MainType.playerHome; b.initialBotCloudSize = 80; });
		Place<Building>(field, Spawn.x, Spawn.y, b => b.buildingType = Building.MainType.weakEnemy);
		Place<EnemyHeroDeploy>(field, Titan.x, Titan.y, d => { d.botModelType = NanoBotModel.Type.tank; d.dropOnDemand = true; });
	}

	[Fact]
	public void OwnDefenseIsLaidOutOnAnArenaMapAndSavedToTheBackend()
	{
		NanoMainLoop loop = NewArenaPlayer();
		Assert.True(loop.pvp.MustSetupDefense());

		loop.pvp.ConfigureMultiplayerClicked();
		RunUntil(() => loop.map.IsConfiguring());
		Touch(loop, Spawn);
		Touch(loop, new Pos(14, 46));
		Assert.True(loop.map.mapConfigure.edited);
		ConfigureHud.instance.SaveClicked();
		Settle(loop);

		Assert.Equal(PopupId.pvpArena, loop.popups.ActiveId());
		Assert.False(loop.pvp.MustSetupDefense());
		Assert.True(loop.pvp.HasPool());
		JsonNode saved = Server("defenses")[NanoMeta.instance.playerId];
		Assert.True(NanoWorld.FindMap(saved["mapId"].GetValue<string>()).IsMultiplayer());
		// buildings as [index, x, y]: the spawn point where it was put
		Assert.Equal(new[] { 0, 20, 8, 1, 14, 46 }, saved["buildings"].AsArray().Select(n => n.GetValue<int>()));
	}

	[Fact]
	public void CancellingEditsAsksFirstAndKeepsTheSavedLayout()
	{
		NanoMainLoop loop = NewArenaPlayer();
		SaveDefense(loop);
		loop.pvp.ConfigureMultiplayerClicked();
		RunUntil(() => loop.map.IsConfiguring());
		Touch(loop, Spawn);
		Touch(loop, new Pos(14, 46));

		ConfigureHud.instance.CancelClicked();
		Frames(30);
		Assert.Equal(PopupId.genericConfirmPopup, loop.popups.ActiveId());
		ConfirmGenericPopup.instance.ConfirmClicked();
		RunUntil(() => loop.popups.IsActive(PopupId.pvpArena));
		loop.pvp.ConfigureMultiplayerClicked();
		RunUntil(() => loop.map.IsConfiguring());

		Assert.Equal(Spawn, loop.map.buildings[1].pos);
		Assert.Equal(Spawn.x, Server("defenses")[NanoMeta.instance.playerId]["buildings"][4].GetValue<int>());
	}

	[Fact]
	public void TappingTheDefendingTitanPicksAnotherOneAndItsDrop()
	{
		NanoMainLoop loop = NewArenaPlayer();
		loop.pvp.ConfigureMultiplayerClicked();
		RunUntil(() => loop.map.IsConfiguring());
		EnemyHeroDeploy deploy = loop.map.enemyHeroDeploys.Single();
		NanoBotModel other = NanoBotModel.UnlockedElitesArray().First(m => m.btype != deploy.botModelType);

		Touch(loop, Titan);
		Touch(loop, Pos.outOfField);
		Touch(loop, Titan);
		Frames(30);
		Assert.Equal(PopupId.pickItem, loop.popups.ActiveId());
		PickItemPopup pick = EnginePlayer.FindActive<PickItemPopup>().Single();
		pick.OnDropOnDemandValueChanged(false);
		pick.SelectionConfirmed(other, 0);
		Frames(30);
		Assert.True(loop.map.mapConfigure.edited);
		ConfigureHud.instance.SaveClicked();
		Settle(loop);

		// heroes as [type, level, three skill levels, drop on demand, x, y]
		JsonArray heroes = Server("defenses")[NanoMeta.instance.playerId]["heroes"].AsArray();
		Assert.Equal((int)other.btype, heroes[0].GetValue<int>());
		Assert.Equal(0, heroes[5].GetValue<int>());
		Assert.Equal(Titan.x, heroes[6].GetValue<int>());
	}

	[Fact]
	public void TestingTheDefenseIsFreeAndLeadsBackToEditing()
	{
		NanoMainLoop loop = NewArenaPlayer();
		loop.pvp.ConfigureMultiplayerClicked();
		RunUntil(() => loop.map.IsConfiguring());
		int energy = loop.pdata.pvpEnergy;

		ConfigureHud.instance.TestClicked();
		RunUntil(() => loop.map.InPlanning() && loop.popups.IsActive(PopupId.gamePlanning));
		Assert.True(loop.map.TestingOwnDefense());
		Attack(loop, Pos.outOfField);
		Assert.Equal(energy, loop.pdata.pvpEnergy);
		RunUntil(() => loop.popups.IsActive(PopupId.loot));
		LootWindow.instance.BackToEditClicked();
		RunUntil(() => loop.map.IsConfiguring());

		ConfigureHud.instance.SaveClicked();
		Settle(loop);
		Assert.False(loop.pvp.MustSetupDefense());
	}

	[Fact]
	public void AttackOnAnotherPlayersDefenseIsWonAndReportedToBoth()
	{
		string defender = PlayerWithDefense();
		NanoMainLoop loop = NewArenaPlayer();
		SaveDefense(loop);
		int energy = loop.pdata.pvpEnergy;

		loop.pvp.PlayMultiplayerClicked();
		RunUntil(() => loop.map.InPlanning());
		Assert.Equal(defender, loop.map.activeDefense.defender.pid);
		Attack(loop, Spawn);

		Assert.True(loop.map.record.won);
		Assert.Equal(energy - 1, loop.pdata.pvpEnergy);
		Assert.Equal(1, loop.pdata.pvpAttacksWon);
		RunUntil(() => loop.popups.IsActive(PopupId.loot));
		Settle(loop);
		JsonNode match = Server("history")[defender][0];
		Assert.Equal(NanoMeta.instance.playerId, match["attackerId"].GetValue<string>());
		Assert.True(match["bestResult"].GetValue<int>() > 0);
		Assert.True(match["trophies"].GetValue<int>() < 0);
		Assert.NotEqual("", match["replayId"].GetValue<string>());
		// the pool reloaded after the win shows the trophies won
		Assert.True(loop.pdata.pvpTrophies > 1000);
		Assert.Equal(Server("pools").First().Value["players"][NanoMeta.instance.playerId].GetValue<int>(), loop.pdata.pvpTrophies);

		LootWindow.instance.NextClicked();
		RunUntil(() => loop.popups.IsActive(PopupId.pvpArena));
	}

	[Fact]
	public void AttackNeedsAnOwnDefenseSavedFirst()
	{
		PlayerWithDefense();
		NanoMainLoop loop = NewArenaPlayer();

		loop.pvp.PlayMultiplayerClicked();
		Frames(30);

		Assert.Equal(PopupId.genericPopup, loop.popups.ActiveId());
		Assert.Null(loop.map.activeDefense);
	}

	[Fact]
	public void SkipPaysAndLoadsTheNextTarget()
	{
		string first = PlayerWithDefense("Alice");
		string second = PlayerWithDefense("Bob");
		NanoMainLoop loop = NewArenaPlayer();
		SaveDefense(loop);
		loop.pvp.PlayMultiplayerClicked();
		RunUntil(() => loop.map.InPlanning());
		string target = loop.map.activeDefense.defender.pid;
		int cash = loop.pdata.cash;
		int cost = Config.Multiplayer.SkipCost(loop.pdata.pvpRank, 0);

		PlanningWindow.instance.SkipClicked();
		RunUntil(() => loop.map.InPlanning() && loop.map.activeDefense.defender.pid != target);

		Assert.Equal(new[] { first, second }.Single(p => p != target), loop.map.activeDefense.defender.pid);
		Assert.Equal(cash - cost, loop.pdata.cash);
		// The planning window names the target that will be fought.
		Assert.Equal(loop.map.activeDefense.defender.alias, PlanningWindow.instance.playerName.text);
	}

	[Fact]
	public void GivingUpALostAttackCountsItAndReturnsToTheArena()
	{
		string defender = PlayerWithDefense();
		NanoMainLoop loop = NewArenaPlayer();
		SaveDefense(loop);
		loop.pvp.PlayMultiplayerClicked();
		RunUntil(() => loop.map.InPlanning());

		// no touch: the bots wait at home until the time is up
		Attack(loop, Pos.outOfField);
		Assert.False(loop.map.record.won);
		RunUntil(() => loop.popups.IsActive(PopupId.loot));
		Assert.True(LootWindow.instance.giveUpButton.gameObject.activeSelf);
		LootWindow.instance.GiveUpClicked();
		Settle(loop);

		Assert.Equal(PopupId.pvpArena, loop.popups.ActiveId());
		Assert.Equal(1, loop.pdata.pvpAttacksLost);
		JsonNode match = Server("history")[defender][0];
		Assert.Equal(0, match["bestResult"].GetValue<int>());
		Assert.Equal(0, match["trophies"].GetValue<int>());
	}

	// Each season that ends while the arena is open, the second one in the same session too, is
	// claimed through its popup once the pool is reloaded; a new defense joins the next season.
	[Fact]
	public void EverySeasonThatEndsInTheSessionIsClaimed()
	{
		NanoMainLoop loop = NewArenaPlayer();
		SaveDefense(loop);

		for (int season = 1; season <= 2; season++) {
			string pool = Server("players")[NanoMeta.instance.playerId]["poolId"].GetValue<string>();
			EditServer("pools", pools => pools[pool]["end"] = NanoMeta.instance.ServerTimeNow());
			RunUntil(() => loop.popups.IsActive(PopupId.pvpSeasonEnd), 10000);
			Assert.Equal(season, loop.pdata.pvpSeasonsClaimed);
			((PvpSeasonEndPopup)loop.popups.activePopup).ClaimClicked();
			SaveDefense(loop);
		}
	}

	[Fact]
	public void PoolRowsRankThePlayersAndShowAnotherPlayersDetails()
	{
		PlayerWithDefense("Rival");
		NanoMainLoop loop = NewArenaPlayer();
		SaveDefense(loop);

		PvpPlayerRow[] rows = EnginePlayer.FindActive<PvpPlayerRow>().Where(r => r.playerContent.activeSelf).ToArray();
		Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.positionLabel.text).OrderBy(t => t));
		PvpPlayerRow rival = rows.Single(r => r.infoButton.gameObject.activeSelf);
		Assert.Equal("Rival", rival.playerAliasLabel.text);
		rival.InfoClicked();
		Frames(30);

		Assert.Equal(PopupId.playerDetails, loop.popups.ActiveId());
		Assert.Equal("Rival", EnginePlayer.FindActive<PlayerDetailsPopup>().Single().nameLabel.text);
	}

	[Fact]
	public void DefenderWatchesTheReplayOfAnAttackAndTakesRevenge()
	{
		string attacker;
		string defender = Attacked(out attacker);

		NanoMainLoop loop = ArenaPlayer(defender);
		Assert.Equal(1, loop.pvp.unseen);
		loop.pvp.HistoryClicked();
		Frames(30);
		DefenseHistoryRow row = EnginePlayer.FindActive<DefenseHistoryRow>().Single();
		row.ReplayClicked();
		RunUntil(() => loop.popups.ActiveId() == PopupId.none && loop.map.MapLoaded());
		MatchReplay replay = MatchReplay.instance;
		Assert.True(loop.hud.replayHud.activeSelf);
		Assert.True(replay.frames.Count > 2);
		loop.hud.PlayReplayClicked();
		RunUntil(() => loop.hud.replaySlider.value == replay.frames.Count - 1);
		// the last frame on the field: the spawn point taken, the attacker's bots shown
		Assert.False(loop.map.buildings[1].gameObject.activeSelf);
		Assert.Equal(replay.frames.Last().Positions(), replay.botsCollection.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
		loop.hud.ReplayBackClicked();
		Frames(30);
		Assert.Equal(PopupId.defenseHistory, loop.popups.ActiveId());

		row = EnginePlayer.FindActive<DefenseHistoryRow>().Single();
		row.RevengeClicked();
		RunUntil(() => loop.map.InPlanning());
		Assert.Equal(attacker, loop.map.activeDefense.defender.pid);
		Attack(loop, Spawn);
		RunUntil(() => loop.popups.IsActive(PopupId.loot));
		Settle(loop);

		Assert.Equal(0, Server("history")[defender][0]["revengesLeft"].GetValue<int>());
		Assert.Equal(defender, Server("history")[attacker][0]["attackerId"].GetValue<string>());
	}

	[Fact]
	public void AReplayThatCannotBeReadLeadsBackToTheHistory()
	{
		string attacker;
		string defender = Attacked(out attacker);
		File.Delete(ServerFile("replay-" + Server("history")[defender][0]["replayId"]));
		NanoMainLoop loop = ArenaPlayer(defender);
		loop.pvp.HistoryClicked();
		Frames(30);
		DefenseHistoryRow row = EnginePlayer.FindActive<DefenseHistoryRow>().Single();
		Assert.True(row.replayButton.gameObject.activeSelf);

		row.ReplayClicked();
		Frames(2);
		RunUntil(() => loop.popups.IsActive(PopupId.defenseHistory) && !NanoMeta.instance.Busy());

		Assert.False(loop.map.MapLoaded());
		Assert.False(EnginePlayer.FindActive<DefenseHistoryRow>().Single().replayButton.gameObject.activeSelf);
	}

	[Fact]
	public void RevengeOnAnAttackerWithoutADefenseClosesIt()
	{
		string attacker;
		string defender = Attacked(out attacker);
		// the attacker's progress starts anew, which drops its defense
		Request("reset", attacker);
		NanoMainLoop loop = ArenaPlayer(defender);
		loop.pvp.HistoryClicked();
		Frames(30);

		EnginePlayer.FindActive<DefenseHistoryRow>().Single().RevengeClicked();
		RunUntil(() => loop.popups.IsActive(PopupId.defenseHistory) && !NanoMeta.instance.Busy());

		Assert.Equal(0, loop.pvp.matchHistory.Single().revengesLeft);
		Assert.False(EnginePlayer.FindActive<DefenseHistoryRow>().Single().revengeButton.gameObject.activeSelf);
		Assert.False(loop.map.InPlanning());
	}

	// A defender, and an attacker (a new player) who has won an attack on its defense.
	static string Attacked(out string attacker)
	{
		string defender = PlayerWithDefense();
		NanoMainLoop loop = NewArenaPlayer();
		SaveDefense(loop);
		attacker = NanoMeta.instance.playerId;
		loop.pvp.PlayMultiplayerClicked();
		RunUntil(() => loop.map.InPlanning());
		Attack(loop, Spawn);
		RunUntil(() => loop.popups.IsActive(PopupId.loot));
		Settle(loop);
		return defender;
	}

	// A player that starts anew, past the training maps with three titans in the loadout, on the
	// arena window once its first requests are done.
	static NanoMainLoop NewArenaPlayer(string alias = null)
	{
		PlayerPrefs.DeleteKey("playerId");
		NanoMainLoop loop = StartGame(Arena);
		loop.pdata.SkipTutorial();
		foreach (NanoBotModel.Type type in new[] { NanoBotModel.Type.tank, NanoBotModel.Type.harvester, NanoBotModel.Type.killer }) {
			loop.pdata.HeroUnlocked(NanoBotModel.Find(type));
			loop.pdata.activeItems.Add(NanoBotModel.Find(type));
		}
		if (alias != null)
			NanoMeta.instance.UpdateAlias(alias);
		loop.pdata.shouldSerialize = true;
		Settle(loop);
		loop.popups.Show(PopupId.pvpArena);
		Frames(30);
		return loop;
	}

	// A player with a save starts on the main menu, which the genuine-app check pops.
	static NanoMainLoop ArenaPlayer(string playerId)
	{
		NanoMainLoop loop = Restart(playerId, Arena);
		Settle(loop);
		loop.popups.Show(PopupId.pvpArena);
		Frames(30);
		return loop;
	}

	static string PlayerWithDefense(string alias = null)
	{
		NanoMainLoop loop = NewArenaPlayer(alias);
		SaveDefense(loop);
		return NanoMeta.instance.playerId;
	}

	static void SaveDefense(NanoMainLoop loop)
	{
		loop.pvp.ConfigureMultiplayerClicked();
		RunUntil(() => loop.map.IsConfiguring());
		ConfigureHud.instance.SaveClicked();
		Settle(loop);
		Assert.False(loop.pvp.MustSetupDefense());
	}

	// Until the backend has answered all the arena asked for and the save is stored.
	static void Settle(NanoMainLoop loop)
	{
		RunUntil(() => !NanoMeta.instance.Busy() && !loop.pvp.NeedBackendOps() && !loop.pdata.shouldSerialize);
	}

	static void Place<T>(Transform field, int x, int y, Action<T> set) where T : Component
	{
		T placed = new GameObject(typeof(T).Name).AddComponent<T>();
		placed.transform.SetParent(field);
		placed.transform.localPosition = new Vector3(x, y, 0);
		set(placed);
	}
}
