using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Play Games, settings, name and e-mail, help, developer tools. All sit behind the
// genuine-app check (the main menu pops itself), so each starts from its own window.
public class SettingsTests : GameTest
{
	// The language test leaves the strings in German: back to the device's language.
	public override void Dispose()
	{
		LS.FirstInit(null);
		base.Dispose();
	}

	// A player in the middle of the campaign (as the debug button leaves one), started anew: the main
	// menu shows and the genuine check pops it.
	static NanoMainLoop StartPlayerWithSave()
	{
		return StartWithSave(pdata => pdata.JumpToMidgame());
	}

	// The settings window, as the main menu's settings button shows it.
	static SettingsWindow ShowSettings(NanoMainLoop loop)
	{
		loop.popups.Show(PopupId.settings);
		Frames(10);
		return SettingsWindow.instance;
	}

	// What the game and its stand-ins print while the action runs.
	static string Logged(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
			Frames(10);
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	[Fact]
	public void PlayGamesSignsInKeepsTheReportsAndSignsOut()
	{
		const string autoSignIn = "AndroidSocialResponse";
		NanoMainLoop loop = StartPlayerWithSave();
		// The main menu signed in once and keeps that choice for later starts.
		Assert.True(CloudHub.instance.ReadyForReporting());
		Assert.Equal(1, PlayerPrefs.GetInt(autoSignIn, -1));
		SettingsWindow settings = ShowSettings(loop);
		Assert.True(settings.googleSignOut.activeSelf);
		Assert.False(settings.googleSignIn.activeSelf);
		Assert.Equal(LS.ToMyUpper(LS.Get("w.missions.title.achievements")), MissionWindow.instance.GoogleButtonText.text);
		Assert.Equal(LS.ToMyUpper(LS.Get("w.warp.button.googleplay")), WarpEntryScreen.instance.GoogleButtonText.text);

		// A warp run's shards reported, with the shard achievements they advance: their screens show them.
		Achievement.WarpShardsGained(120);
		CloudHub.instance.ReportWarpResult(120);
		Assert.Contains("leaderboard YOUR_LEADERBOARD_ID: best score 120", Logged(ShowAnd(loop, PopupId.warpEntry, WarpEntryScreen.instance.GPGSLeaderboardClicked)));
		string achievements = Logged(ShowAnd(loop, PopupId.achievements, MissionWindow.instance.GPGSAchievementsClicked));
		Assert.All(Achievement.achievements.Where(a => a.stringId.StartsWith("a.gain_warp_shards")), a => Assert.Contains(a.androidId, achievements));

		settings = ShowSettings(loop);
		settings.SignOutClicked();
		Assert.True(settings.googleSignIn.activeSelf);
		Assert.False(settings.googleSignOut.activeSelf);
		Assert.Equal("SIGN IN", MissionWindow.instance.GoogleButtonText.text);
		Assert.Equal("SIGN IN", WarpEntryScreen.instance.GoogleButtonText.text);
		// Signed out, the achievements button signs in instead of showing them.
		Assert.DoesNotContain("achievements:", Logged(ShowAnd(loop, PopupId.achievements, MissionWindow.instance.GPGSAchievementsClicked)));
		Assert.True(CloudHub.instance.ReadyForReporting());
		Assert.Equal(LS.ToMyUpper(LS.Get("w.missions.title.achievements")), MissionWindow.instance.GoogleButtonText.text);

		// A player who signed out is not signed in at the next start.
		ShowSettings(loop).SignOutClicked();
		Restart();
		Assert.False(CloudHub.instance.ReadyForReporting());
		Assert.Equal(0, PlayerPrefs.GetInt(autoSignIn, -1));
	}

	// The window that holds the button, then the button.
	static Action ShowAnd(NanoMainLoop loop, PopupId window, Action button)
	{
		return () =>
		{
			loop.popups.Show(window);
			Frames(10);
			Assert.Equal(window, loop.popups.ActiveId());
			button();
		};
	}

	[Fact]
	public void SoundMusicAndReplaySwitchesAreKeptForTheNextStart()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		SettingsWindow settings = ShowSettings(loop);
		Assert.True(settings.soundToggle.isOn);
		Assert.True(settings.musicToggle.isOn);
		Assert.False(ReplayHub.instance.masterOn);

		settings.OnSoundValueChanged(false);
		settings.OnMusicValueChanged(false);
		settings.OnReplaysValueChanged(true);
		float fx, music;
		loop.nanoAudio.masterMixer.GetFloat("FXVolume", out fx);
		loop.nanoAudio.masterMixer.GetFloat("MusicVolume", out music);
		Assert.Equal(-80f, fx);
		Assert.Equal(-80f, music);

		loop = Restart();
		settings = ShowSettings(loop);
		Assert.False(settings.soundToggle.isOn);
		Assert.False(settings.musicToggle.isOn);
		Assert.True(ReplayHub.instance.masterOn);
		loop.nanoAudio.masterMixer.GetFloat("FXVolume", out fx);
		Assert.Equal(-80f, fx);
	}

	[Fact]
	public void LanguageChosenInSettingsRelabelsTheTipOnlyWhenItChanges()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		SettingsWindow settings = ShowSettings(loop);
		Assert.Equal("en", LS.locale);

		settings.ShowLanguagePopup(true);
		settings.ChangeLang("de");

		Assert.Equal("de", LS.locale);
		Assert.False(settings.changeLanguagePopup.activeSelf);
		Assert.Contains(settings.tipLabel.text, Enumerable.Range(1, 45).Select(i => LS.Get("tip." + i)));
		// The language already in use: the list closes, the tip stays.
		string tip = settings.tipLabel.text;
		settings.ShowLanguagePopup(true);
		settings.ChangeLang("de");
		Assert.Equal(tip, settings.tipLabel.text);
		Assert.False(settings.changeLanguagePopup.activeSelf);
		// The choice is kept on the device for the next start.
		Restart();
		Assert.Equal("de", LS.locale);
	}

	[Fact]
	public void CreditsOpenOverSettingsAndTheBackKeyReturnsToSettings()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		SettingsWindow settings = ShowSettings(loop);

		settings.CreditsClicked();
		Frames(10);
		Assert.Equal(PopupId.creditsPopup, loop.popups.ActiveId());
		// Only from the settings window: a second click over the credits stacks nothing.
		settings.CreditsClicked();
		Assert.Single(loop.popups.previous);

		Back();
		Assert.Equal(PopupId.settings, loop.popups.ActiveId());
	}

	[Fact]
	public void PlayerSetsNameFromSettingsAndTheBackendKeepsIt()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		Assert.True(NanoMeta.instance.BadAlias());
		SettingsWindow settings = ShowSettings(loop);

		settings.EditAvatarClicked();
		Frames(10);
		Assert.Equal(PopupId.editAvatar, loop.popups.ActiveId());
		EditAvatarWindow.instance.nameInputField.text = "Ada";
		EditAvatarWindow.instance.EditNameDone();
		RunUntil(() => !NanoMeta.instance.Busy());

		Assert.Equal(PopupId.settings, loop.popups.ActiveId());
		Assert.Equal("Ada", NanoMeta.instance.playerAlias);
		StartGame();
		Assert.Equal("Ada", NanoMeta.instance.playerAlias);
	}

	[Fact]
	public void NameAnotherPlayerHoldsIsRefused()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		// Another player took "Ada" first.
		Boomlagoon.JSON.JSONObject args = new Boomlagoon.JSON.JSONObject();
		args.Add("alias", "Ada");
		Request("alias", Request("login").GetString("playerId"), args);
		ShowSettings(loop).EditAvatarClicked();
		Frames(10);

		EditAvatarWindow.instance.nameInputField.text = "ada";
		EditAvatarWindow.instance.EditNameDone();
		RunUntil(() => !NanoMeta.instance.Busy());

		Assert.Equal(PopupId.editAvatar, loop.popups.ActiveId());
		Assert.Equal("That name is already taken.", EditAvatarWindow.instance.errorLabel.text);
		Assert.True(NanoMeta.instance.BadAlias());
	}

	[Fact]
	public void PlayerEntersContactEmailAfterABadOne()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		// As the main menu opens it for a player the backend asks for an e-mail.
		EnterEmailWindow.instance.Activate(null);
		Frames(10);
		Assert.Equal(PopupId.enterEmail, loop.popups.ActiveId());

		EnterEmailWindow.instance.emailInputField.text = "ada@example";
		EnterEmailWindow.instance.EditEmailDone();
		Assert.Equal("Please enter a valid e-mail address.", EnterEmailWindow.instance.errorLabel.text);
		Assert.Equal(PopupId.enterEmail, loop.popups.ActiveId());

		EnterEmailWindow.instance.emailInputField.text = "ada@example.org";
		EnterEmailWindow.instance.EditEmailDone();
		RunUntil(() => !NanoMeta.instance.Busy());

		Assert.Equal(PopupId.none, loop.popups.ActiveId());
		StartGame();
		Assert.Equal("ada@example.org", NanoMeta.instance.betaEmail);
	}

	[Fact]
	public void FaqAsksForANameFirstThenSupportShowsWhoAsks()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		SettingsWindow settings = ShowSettings(loop);

		string log = Logged(settings.FaqClicked);
		Assert.Equal(PopupId.editAvatar, loop.popups.ActiveId());
		Assert.DoesNotContain("Helpshift would show", log);

		EditAvatarWindow.instance.nameInputField.text = "Ada";
		log = Logged(EditAvatarWindow.instance.EditNameDone);
		Assert.Equal(PopupId.settings, loop.popups.ActiveId());
		Assert.Contains("Helpshift would show the FAQs", log);
		Assert.Contains("tier0", log);

		log = Logged(settings.ContactUsClicked);
		Assert.Contains("Helpshift would show a conversation with Ada <>", log);
	}

	[Fact]
	public void LinksOpenTheForumFacebookAndTwitter()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		SettingsWindow settings = ShowSettings(loop);

		string log = Logged(() =>
		{
			settings.ForumClicked();
			settings.FacebookClicked();
			settings.TwitterClicked();
		});

		Assert.Contains("Application.OpenURL: http://forum.studio.example/", log);
		Assert.Contains("Application.OpenURL: https://www.facebook.com/examplegame", log);
		Assert.Contains("Application.OpenURL: https://twitter.com/ExampleGame", log);
	}

	[Fact]
	public void HelpWindowFromTheCouponPopupShowsTheFaqsAndTheForum()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		NanoMeta.instance.UpdateAlias("Ada");
		loop.popups.Show(PopupId.enterCoupon);
		Frames(10);

		((CouponPopup)loop.popups.activePopup).HelpShiftClicked();
		Frames(10);
		Assert.Equal(PopupId.help, loop.popups.ActiveId());
		HelpWindow help = (HelpWindow)loop.popups.activePopup;
		string log = Logged(() =>
		{
			help.FaqClicked();
			help.ContactUsClicked();
			help.ForumClicked();
		});

		Assert.Contains("Helpshift would show the FAQs", log);
		Assert.Contains("Helpshift would show a conversation with", log);
		Assert.Contains("Application.OpenURL: http://forum.studio.example/", log);
	}

	[Fact]
	public void RatingOpensTheStoreAndIsNotAskedAgain()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		loop.popups.Show(PopupId.rateThisAppPopup);
		Frames(10);

		string log = Logged(RateThisAppPopup.instance.RateClicked);
		RunUntil(() => !loop.pdata.shouldSerialize && !NanoMeta.instance.Busy());

		Assert.Contains("Application.OpenURL: market://details?id=com.example.game", log);
		Assert.Equal(PopupId.none, loop.popups.ActiveId());
		// The save the next start loads marks this version as rated, which ShouldRate checks.
		loop = StartGame();
		Assert.Equal(NanoMeta.instance.bundleVersion, SaveData(loop).GetObject("records").GetString("lastRateAppBundle"));
	}

	// The backend decides who is a developer: the test gives this player the role in the backend's own data.
	static void MakeDeveloper()
	{
		EditServer("players", players => players[NanoMeta.instance.playerId]["developer"] = true);
	}

	[Fact]
	public void DeveloperRoleOpensTheSettingsToolsThatResetProgress()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		SettingsWindow settings = ShowSettings(loop);
		Assert.False(settings.debugOptionsContainer.activeSelf);
		Assert.Equal(string.Empty, settings.developerInfoLabel.text);

		MakeDeveloper();
		loop = Restart();
		settings = ShowSettings(loop);
		Assert.True(settings.debugOptionsContainer.activeSelf);
		Assert.Contains("Developer: True", settings.developerInfoLabel.text);

		int tokens = loop.pdata.tokens;
		settings.DebugGetTokensClicked();
		Assert.Equal(tokens + 200, loop.pdata.tokens);
		Assert.True(NanoMeta.instance.debugMode);

		settings.ResetProgressClicked();
		RunUntil(() => loop.popups.IsActive(PopupId.gamePlanning) && !NanoMeta.instance.Busy());
		Assert.Equal(1, loop.map.activeMap.no);
		// The next start finds a new player's progress.
		loop = StartGame();
		Assert.Equal(PopupId.gamePlanning, loop.popups.ActiveId());
		Assert.Equal(1, loop.pdata.lastOpenMapNo);
	}

	[Fact]
	public void DeveloperInDebugModeReloadsTheSaveFromSettings()
	{
		NanoMainLoop loop = StartPlayerWithSave();
		MakeDeveloper();
		loop = Restart();
		int lastMap = loop.pdata.lastOpenMapNo;
		SettingsWindow settings = ShowSettings(loop);
		Assert.False(settings.reloadSavegameContainer.activeSelf);

		settings.DebugEnableDebugMode();
		Assert.True(settings.reloadSavegameContainer.activeSelf);
		settings.ReloadNormalGameClicked();
		Assert.True(NanoMeta.instance.LoadingInitialData());

		RunUntil(() => loop.popups.IsActive(PopupId.mainMenu));
		Assert.True(NanoMeta.instance.hadSaveGame);
		Assert.Equal(lastMap, loop.pdata.lastOpenMapNo);
	}

	// A new player's first battle, paused.
	static NanoMainLoop PausedBattle()
	{
		NanoMainLoop loop = FirstBattle();
		loop.PauseClicked();
		return loop;
	}

	[Fact]
	public void DeveloperWinsTheBattleFromThePauseWindow()
	{
		PausedBattle();
		Assert.False(PausePopup.instance.debugOptionsContainer.activeSelf);

		MakeDeveloper();
		NanoMainLoop loop = PausedBattle();
		Assert.True(PausePopup.instance.debugOptionsContainer.activeSelf);
		PausePopup.instance.DebugWinLevelClicked();

		// Won: the results show and the next map opens.
		RunUntil(() => loop.popups.IsActive(PopupId.loot) && loop.pdata.lastOpenMapNo == 2);
		Assert.True(loop.map.gameEndedToVictory);
		Assert.True(NanoMeta.instance.debugMode);
	}
}
