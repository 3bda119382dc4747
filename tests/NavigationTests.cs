using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The first screen's message of the day, staying connected, the back key and the generic
// dialogs, the tutorial and hints: the game started through host's scene builders.
public class NavigationTests : GameTest
{
	static readonly string config = Path.Combine(AppContext.BaseDirectory, "Data", "ServerConfig.json");
	readonly string shippedConfig = File.ReadAllText(config);

	public override void Dispose()
	{
		NanoServer.Backend.Unreachable = false;
		File.WriteAllText(config, shippedConfig);
		base.Dispose();
	}

	// A player with progress gets the backend's message over the main menu, then the daily chest.
	[Fact]
	public void MessageOfTheDayShowsOverTheMainMenuAndTheDailyChestAfterIt()
	{
		SaveProgress(pdata => pdata.BoughtDaily(1));
		SetMotd("[\"News\", \"Warp opens today\", \"Go\"]", false);

		NanoMainLoop loop = StartGame(null, l => l.popups.IsActive(PopupId.motd));
		MotdPopup motd = EnginePlayer.FindActive<MotdPopup>().Single();

		Assert.Equal(new[] { "News", "Warp opens today", "Go" }, new[] { motd.titleLabel.text, motd.contentLabel.text, motd.continueButtonLabel.text });
		Assert.True(motd.continueButton.activeSelf);
		Assert.True(loop.popups.ActiveOnStack(PopupId.mainMenu));
		motd.ContinueClicked();
		Assert.Equal(PopupId.dailyReward, loop.popups.ActiveId());
		Assert.True(loop.popups.ActiveOnStack(PopupId.mainMenu));
	}

	// A forced update stops the game at the message, with no way on, even once the genuine-app
	// check or the back key has closed it.
	[Fact]
	public void ForcedUpdateHoldsTheGameAtTheMessage()
	{
		SaveProgress();
		SetMotd("[\"Update\", \"A new version is out\", \"Go\"]", true);

		NanoMainLoop loop = StartGame(null, l => l.popups.IsActive(PopupId.motd));
		MotdPopup motd = EnginePlayer.FindActive<MotdPopup>().Single();
		motd.ContinueClicked();
		Frames(90);
		Back();
		Frames(30);

		Assert.Equal(PopupId.motd, loop.popups.ActiveId());
		Assert.False(motd.continueButton.activeSelf);
		Assert.False(loop.map.InPlanning());
	}

	// A request that gets no answer waits on the connecting window, then asks to reconnect.
	[Fact]
	public void FailedRequestAsksToReconnectUntilARetryGetsThrough()
	{
		NanoMainLoop loop = StartGame();
		RunUntil(() => !NanoMeta.instance.Busy());
		NanoServer.Backend.Unreachable = true;
		NanoMeta.instance.lazySave = true;
		NanoMeta.instance.TriggerLazySave();
		RunUntil(() => loop.popups.IsActive(PopupId.clickToReconnectPopup));

		Assert.Equal(NanoMainLoop.State.reconnect, loop.state);
		Assert.True(ConnectingWindow.instance.connecting);

		NanoServer.Backend.Unreachable = false;
		EnginePlayer.FindActive<ClickToReconnectPopup>().Single().ReconnectClicked();
		RunUntil(() => !ConnectingWindow.instance.connecting && !NanoMeta.instance.IsSyncingSave());

		Assert.Equal(NanoMainLoop.State.running, loop.state);
		Assert.Equal(PopupId.gamePlanning, loop.popups.ActiveId());
	}

	// A battle that loses the backend stops while the game waits, and goes on paused.
	[Fact]
	public void BattleStopsWhileTheGameWaitsForTheBackendAndGoesOnPaused()
	{
		NanoMainLoop loop = FirstBattle();
		NanoServer.Backend.Unreachable = true;
		NanoMeta.instance.lazySave = true;
		NanoMeta.instance.TriggerLazySave();
		RunUntil(() => loop.popups.IsActive(PopupId.connecting));
		int turn = loop.map.turn;
		Frames(10);
		Assert.Equal(turn, loop.map.turn);

		NanoServer.Backend.Unreachable = false;
		RunUntil(() => !ConnectingWindow.instance.connecting);
		Assert.Equal(PopupId.paused, loop.popups.ActiveId());
		Assert.True(loop.map.GamePlayed());
		Assert.False(loop.map.Running());
	}

	// The first load waits while the backend is away, then goes on to the first screen.
	[Fact]
	public void FirstLoadWaitsForTheBackendAndGoesOnOnceItAnswers()
	{
		NanoMainLoop loop = BootUnanswered();
		RunUntil(() => loop.popups.IsActive(PopupId.clickToReconnectPopup));

		Assert.Equal(NanoMainLoop.State.init, loop.state);
		Assert.True(loop.popups.ActiveOnStack(PopupId.connecting));
		Assert.False(ConnectingWindow.instance.goOfflineContainer.activeSelf);

		NanoServer.Backend.Unreachable = false;
		EnginePlayer.FindActive<ClickToReconnectPopup>().Single().ReconnectClicked();
		RunUntil(() => loop.popups.IsActive(PopupId.gamePlanning));

		Assert.Equal(NanoMainLoop.State.running, loop.state);
		Assert.False(NanoMeta.instance.InOfflineMode());
	}

	// A development build may leave the first load and play offline.
	[Fact]
	public void DevelopmentBuildGoesOfflineWhileTheFirstLoadWaits()
	{
		NanoMainLoop loop = BootUnanswered(NanoMeta.BuildMode.development);
		RunUntil(() => loop.popups.IsActive(PopupId.connecting));
		Assert.True(ConnectingWindow.instance.goOfflineContainer.activeSelf);

		EnginePlayer.FindActive<ConnectingWindow>().Single().GoOfflineClicked();
		RunUntil(() => loop.map.InPlanning());

		Assert.True(NanoMeta.instance.InOfflineMode());
		Assert.Equal(PopupId.gamePlanning, loop.popups.ActiveId());
		Assert.Equal(1, loop.map.activeMap.no);
		Assert.True(NanoMeta.instance.ServerTimeNow() > 0);
	}

	// The back key closes the dialog on top, then goes back from the window to the main menu,
	// and quits the game from there.
	[Fact]
	public void BackKeyClosesTheDialogOnTopThenGoesBackToTheMainMenuAndQuitsThere()
	{
		SaveProgress();
		NanoMainLoop loop = StartGame();
		bool confirmed = false;
		MainMenuWindow.instance.SettingsClicked();
		ConfirmGenericPopup.instance.Activate("Sure?", "Really?", () => confirmed = true);

		Back();
		Assert.Equal(PopupId.settings, loop.popups.ActiveId());
		Assert.False(confirmed);
		Back();
		Assert.Equal(PopupId.mainMenu, loop.popups.ActiveId());
		Assert.False(EnginePlayer.QuitRequested);
		Back();
		Assert.True(EnginePlayer.QuitRequested);
	}

	// A map opened while the start's menu music still fades the last song out gets its planning
	// music, and keeps it.
	[Fact]
	public void PlanningMusicOfAMapOpenedRightAfterTheStartKeepsPlaying()
	{
		SaveProgress();
		NanoMainLoop loop = StartGame();
		loop.map.LoadMap(NanoWorld.FindMapByNo(loop.pdata.lastOpenMapNo));
		RunUntil(() => loop.map.MapLoaded() && loop.popups.IsActive(PopupId.gamePlanning));
		Frames(90);

		Assert.Contains(loop.nanoAudio.GetComponents<AudioSource>(), source => source.clip == loop.nanoAudio.music.planning && source.volume == 1f);
	}

	// In a battle the back key pauses and resumes it; on the results it leads to the main menu.
	[Fact]
	public void BackKeyPausesAndResumesTheBattleAndLeavesTheResultsForTheMainMenu()
	{
		NanoMainLoop loop = FirstBattle();
		Back();
		Assert.Equal(PopupId.paused, loop.popups.ActiveId());
		Assert.False(loop.map.Running());
		int turn = loop.map.turn;
		Frames(10);
		Assert.Equal(turn, loop.map.turn);
		Back();
		Assert.Equal(PopupId.none, loop.popups.ActiveId());
		Assert.True(loop.map.Running());

		loop.map.EndAttack(true, true);
		RunUntil(() => loop.popups.IsActive(PopupId.loot));
		Back();
		Assert.Equal(PopupId.mainMenu, loop.popups.ActiveId());
	}

	// Popups that cannot be closed are left by their own buttons only: the back key takes the
	// rate prompt's "no thanks" and leaves the daily chest up.
	[Fact]
	public void BackKeyTakesTheWayOutThatAPopupOffersOrNone()
	{
		SaveProgress(pdata => pdata.BoughtDaily(1));
		NanoMainLoop loop = StartGame();
		loop.popups.Show(PopupId.rateThisAppPopup, true);

		Back();
		Assert.Equal(PopupId.mainMenu, loop.popups.ActiveId());
		Assert.False(loop.pdata.ShouldRate(loop));

		loop.HandleDailyRewards();
		Back();
		Frames(5);
		Assert.Equal(PopupId.dailyReward, loop.popups.ActiveId());
	}

	// A confirmation runs its action once, on confirm only; it and the notices return to the
	// window under them.
	[Fact]
	public void ConfirmationRunsItsActionOnlyOnConfirmAndDialogsReturnToTheWindowUnderThem()
	{
		SaveProgress();
		NanoMainLoop loop = StartGame();
		int confirmed = 0;
		loop.popups.Show(PopupId.settings);
		ConfirmGenericPopup.instance.Activate("Sure?", "Really?", () => confirmed++);
		ConfirmGenericPopup.instance.CancelClicked();
		Assert.Equal(PopupId.settings, loop.popups.ActiveId());
		ConfirmGenericPopup.instance.Activate("Sure?", "Really?", () => confirmed++, 5);
		Assert.Equal("5", ConfirmGenericPopup.instance.tokenCostLabel.text);
		ConfirmGenericPopup.instance.ConfirmClicked();
		ConfirmGenericPopup.instance.ConfirmClicked();

		Assert.Equal(1, confirmed);
		Assert.Equal(PopupId.settings, loop.popups.ActiveId());
		// An action that asks again: the second confirmation runs its own action.
		ConfirmGenericPopup.instance.Activate("Sure?", "Really?", () => ConfirmGenericPopup.instance.Activate("Sure?", "Really?", () => confirmed++));
		ConfirmGenericPopup.instance.ConfirmClicked();
		ConfirmGenericPopup.instance.ConfirmClicked();
		Assert.Equal(2, confirmed);
		Assert.Equal(PopupId.settings, loop.popups.ActiveId());

		CannotBeDoneGenericPopup.instance.Activate("No", "Not now");
		CannotBeDoneGenericPopup.instance.CloseMeClick();
		Assert.Equal(PopupId.settings, loop.popups.ActiveId());
		GenericPopup.instance.Activate("Locked", "Later");
		Assert.Equal("LOCKED", GenericPopup.instance.titleLabel.text);
		Back();
		Assert.Equal(PopupId.settings, loop.popups.ActiveId());
	}

	// The first battle's hints pause it until dismissed: the base at 2 s, and at 8 s, while the
	// bots still gather at home, how to move them.
	[Fact]
	public void FirstBattleHintsPauseItUntilDismissed()
	{
		NanoMainLoop loop = FirstBattle();
		TrainerOverlay trainer = loop.trainerOverlay;
		RunUntil(() => trainer.IsActive());

		Assert.Equal(LS.Get("trainer.training_1_init"), trainer.trainingText.text);
		Assert.Equal(2 * GameMap.TURNS_PER_SECOND, loop.map.turn);
		Assert.False(loop.map.Running());
		Back();
		Assert.False(trainer.IsActive());
		Assert.True(loop.map.Running());

		RunUntil(() => trainer.IsActive());
		Assert.Equal(LS.Get("trainer.movement_hint"), trainer.trainingText.text);
		Assert.Equal(8 * GameMap.TURNS_PER_SECOND, loop.map.turn);
		trainer.DismissClicked();
		Assert.True(loop.map.Running());
	}

	// A window's hint comes after a moment, or at once on a tap on the dimmed screen; the back
	// key closes a tip before the hint, and the hint before the window.
	[Fact]
	public void WindowHintComesAfterAMomentOrOnATapAndTheBackKeyClosesTipThenHint()
	{
		NanoMainLoop loop = FirstBattle();
		TrainerOverlay trainer = loop.trainerOverlay;
		loop.map.EndAttack(true, true);
		RunUntil(() => loop.popups.IsActive(PopupId.loot) && loop.pdata.lastOpenMapNo == 2);
		Back();
		Frames(1);
		Assert.True(trainer.IsActive());
		Assert.False(trainer.trainerBox.activeSelf);
		trainer.BgClicked();
		Assert.Equal(LS.Get("trainer.dashboard_first"), trainer.trainingText.text);
		Assert.True(trainer.trainerBox.activeSelf);
		// the genuine check pops the main menu, and its hint goes with it
		RunUntil(() => loop.popups.ActiveId() == PopupId.none);
		Frames(1);
		Assert.False(trainer.IsActive());

		loop.popups.Show(PopupId.mapSelection);
		Frames(40);
		Assert.False(trainer.trainerBox.activeSelf);
		Frames(10);
		Assert.Equal(LS.Get("trainer.starmap_first"), trainer.trainingText.text);
		Assert.True(trainer.trainerBox.activeSelf);
		loop.infoOverlay.InitForTip(MapSelection.instance.gameObject, "A tip");
		Back();
		Assert.False(loop.infoOverlay.IsActive());
		Assert.True(trainer.IsActive());
		Back();
		Assert.False(trainer.IsActive());
		Assert.Equal(PopupId.mapSelection, loop.popups.ActiveId());
	}

	// The killer's first skill point, from a chip, is spent through the hint's own button.
	[Fact]
	public void KillerSkillHintSpendsTheFirstSkillPoint()
	{
		NanoMainLoop loop = StartGame();
		RunUntil(() => loop.map.MapLoaded());
		loop.pdata.SkipTutorial();
		NanoBotModel killer = NanoBotModel.killer;
		Assert.Equal(1, killer.level);
		// a chip fitted, as the equip window fits it, brings a skill point
		killer.Equip(NanoPart.CHIP_SLOT, NanoPart.GearNo(1, NanoPart.CHIP_SLOT), loop.pdata.MaxBotLevel());
		int points = killer.UnassignedSkillPoints();
		int skill = killer.skillLevel[1];
		Inventory.instance.Activate(PopupId.mainMenu, false, killer);
		Inventory.instance.details.SkillsClicked();
		TrainerOverlay trainer = loop.trainerOverlay;
		RunUntil(() => trainer.trainerBox.activeSelf);

		Assert.Equal(LS.Get("trainer.force_killer_skill"), trainer.trainingText.text);
		Assert.True(trainer.forceKillerSkillButton.gameObject.activeSelf);
		Assert.False(trainer.continueButton.gameObject.activeSelf);
		trainer.ForcedUpgradeKillerSkill();

		Assert.Equal(skill + 1, killer.skillLevel[1]);
		Assert.Equal(points - 1, killer.UnassignedSkillPoints());
		Assert.False(trainer.IsActive());
		Assert.True(trainer.continueButton.gameObject.activeSelf);
	}

	// Deploying on the first world's last map with one titan slot only stops at a hint whose
	// dismissal opens the trader.
	[Fact]
	public void TankHintStopsTheLastMapOfTheFirstWorldAndOpensTheTrader()
	{
		NanoMainLoop loop = StartGame();
		RunUntil(() => loop.map.MapLoaded());
		loop.pdata.SkipTutorial();
		NanoWorld first = NanoWorld.worlds[1];
		loop.map.SetActiveMap(first.maps.Last());
		loop.map.LoadLevel();
		RunUntil(() => loop.map.MapLoaded() && loop.map.InPlanning());
		Assert.True(loop.pdata.MaxBotModelsInUse() < 2);

		PlanningWindow.instance.DeployClicked();
		Assert.Equal(LS.Get("trainer.tank_needed"), loop.trainerOverlay.trainingText.text);
		Assert.True(loop.map.InPlanning());
		loop.trainerOverlay.DismissClicked();

		Assert.False(loop.trainerOverlay.IsActive());
		Assert.Equal(PopupId.shop, loop.popups.ActiveId());
	}

	// Boots a player with progress (as the pause window's skip-tutorial button leaves one), what
	// else is given, saved.
	void SaveProgress(Action<NanoPlayerData> also = null)
	{
		NanoMainLoop loop = StartGame();
		loop.pdata.SkipTutorial();
		if (also != null)
			also(loop.pdata);
		Save(loop);
	}

	// The backend's message of the day: [title, text, button label], and whether it forces an update.
	static void SetMotd(string message, bool forcedUpdate)
	{
		string text = Regex.Replace(File.ReadAllText(config), "\"motd\": \\{[^}]*\\}",
			"\"motd\": {\"message\": " + message + ", \"forcedUpdate\": " + (forcedUpdate ? "true" : "false") + ", \"firstWindow\": \"\"}");
		File.WriteAllText(config, text);
	}

	// A start whose backend stops answering once the config is in (the main scene is there).
	static NanoMainLoop BootUnanswered(NanoMeta.BuildMode build = NanoMeta.BuildMode.production)
	{
		NanoMainLoop loop = StartGame(null, l => true);
		NanoServer.Backend.Unreachable = true;
		NanoMeta.instance.buildMode = build;
		return loop;
	}
}
