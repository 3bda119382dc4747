/*
 * Settings window with audio toggles, language choice, tips, games-service sign-in, help desk
 * access, social links, and debug tools shown only in developer or debug setups. ExtraShow resets
 * the notification counter, picks a tip, hides the language picker and calls Refresh. Refresh sets
 * each section's visibility from NanoMeta flags and syncs the toggles with the audio state.
 * ExtraUpdate updates the help badge whenever the master's count changes. Most debug handlers call
 * EnableDebug first, so the session is switched into debug mode before player data is changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindow : PanelWindow
{
	public SettingsWindow()
	{
	}

	/// <summary>
	/// Changed only by ToggleHeroInDashboard; other code reads it.
	/// </summary>
	public bool hideHeroInDashboard
	{
		get;
		private set;
	}

	public override void Prepare()
	{
		SettingsWindow.instance = this;
		base.Prepare();
	}

	protected override void ExtraShow()
	{
		// Set to -1 so the first ExtraUpdate after opening sees a change and sets the badge for
		// any non-negative count.
		this.notifications = -1;
		this.NextTipClicked();
		this.nextSubpageLink.SetActive(this.master.meta.DevelopmentBuild());
		this.changeLanguagePopup.SetActive(false);
		this.Refresh();
	}

	protected override void ExtraUpdate()
	{
		if (this.master.helpshiftNotifications != this.notifications)
		{
			this.notifications = this.master.helpshiftNotifications;
			// A count of zero or less hides the badge.
			if (this.notifications > 0)
			{
				this.contactUsIndicator.SetActive(true);
				this.contactUsCountLabel.text = this.notifications.ToString();
			}
			else
			{
				this.contactUsIndicator.SetActive(false);
			}
		}
	}

	public void Refresh()
	{
		NanoMeta meta = NanoMeta.instance;
		this.debugOptionsContainer.SetActive(meta.DeveloperOptions());
		// Savegame reload is offered only in debug mode while online.
		this.reloadSavegameContainer.SetActive(meta.debugMode && !meta.InOfflineMode());
		this.jumpToMidgameContainer.SetActive(!meta.debugMode);
		this.switchToDebugContainer.SetActive(!meta.debugMode);
		this.toggleDebugIndicatorContainer.SetActive(meta.debugMode);
		// This later assignment replaces the one above, so the midgame button depends only on the
		// last opened map being before the midgame map.
		this.jumpToMidgameContainer.SetActive(this.master.pdata.lastOpenMapNo < NanoPlayerData.MIDGAME_MAPNO);
		this.buildInfoLabel.text = this.master.meta.fullVersionString;
		if (meta.DevelopmentBuild() || meta.developer || meta.debugMode)
		{
			// The placeholders are out of order: {3} is the player id, the fourth array item.
			this.developerInfoLabel.text = string.Format("uuid {0}\npid {3}\nGroup: {1} - Developer: {2}", new object[]
			{
				meta.MyIdentifier(),
				meta.playerGroup,
				meta.developer,
				meta.playerId
			});
		}
		else
		{
			this.developerInfoLabel.text = string.Empty;
		}
		this.soundToggle.isOn = this.master.nanoAudio.isFxOn;
		this.musicToggle.isOn = this.master.nanoAudio.isMusicOn;
		// Replay controls appear only in the macOS editor, and only when replays are usable.
		bool showReplayControls = ReplayHub.Usable() && Application.platform == RuntimePlatform.OSXEditor;
		this.replayControlsContainer.SetActive(showReplayControls);
		if (showReplayControls)
		{
			this.replayMasterToggle.isOn = ReplayHub.instance.masterOn;
		}
		this.googleButtonsContainer.SetActive(true);
		this.SignInButtonRefresh();
	}

	public void SignOutClicked()
	{
		CloudHub.instance.PlayGamesSignOut();
		this.SignInButtonRefresh();
	}

	public void SignInClicked()
	{
		CloudHub.instance.PlayGamesSignIn();
	}

	public void SignInButtonRefresh()
	{
		// Sign-in and sign-out are mutually exclusive on ReadyForReporting. The same state
		// relabels the games-service buttons in the warp entry screen and the mission window, so
		// those instances must exist.
		this.googleSignOut.SetActive(CloudHub.instance.ReadyForReporting());
		this.googleSignIn.SetActive(!CloudHub.instance.ReadyForReporting());
		if (CloudHub.instance.ReadyForReporting())
		{
			WarpEntryScreen.instance.GoogleButtonText.text = LS.ToMyUpper(LS.Get("w.warp.button.googleplay"));
			MissionWindow.instance.GoogleButtonText.text = LS.ToMyUpper(LS.Get("w.missions.title.achievements"));
		}
		else
		{
			WarpEntryScreen.instance.GoogleButtonText.text = LS.ToMyUpper(LS.Get("w.settings.button.sign.in"));
			MissionWindow.instance.GoogleButtonText.text = LS.ToMyUpper(LS.Get("w.settings.button.sign.in"));
		}
	}

	private Dictionary<string, object> GetHelpShiftConfig()
	{
		Dictionary<string, object> config = new Dictionary<string, object>();
		Dictionary<string, object> metadata = new Dictionary<string, object>();
		// Tokens bought as daily count at one fifth. For example, 500 bought plus 2500 daily gives
		// 500 + 500 = 1000, which is tier1 because tier2 needs strictly more than 1000.
		int tokensCounted = this.master.pdata.tokensBought + this.master.pdata.tokensBoughtAsDaily / 5;
		string[] tags;
		if (tokensCounted > 2900)
		{
			tags = new string[]
			{
				"robocide",
				"tier3"
			};
		}
		else if (tokensCounted > 1000)
		{
			tags = new string[]
			{
				"robocide",
				"tier2"
			};
		}
		else if (tokensCounted > 0)
		{
			tags = new string[]
			{
				"robocide",
				"tier1"
			};
		}
		else
		{
			tags = new string[]
			{
				"robocide",
				"tier0"
			};
		}
		metadata.Add("hs-tags", tags);
		metadata.Add("group", this.master.meta.playerGroup.ToString());
		metadata.Add("locale", LS.locale);
		metadata.Add("xpLevel", this.master.pdata.PlayerLevel());
		metadata.Add("playedSince", this.master.pdata.gameVersionWhenCreated);
		// The tags and metadata are nested under one key in the config passed to the help SDK.
		config.Add("hs-custom-metadata", metadata);
		return config;
	}

	private bool CheckHelpshiftClick(Action next)
	{
		// Returns true only when the help SDK exists and the alias is acceptable. With a bad
		// alias, the avatar editor opens with next as its continuation, so the original button
		// action runs again after editing.
		if (!this.master.meta.HasHelpshift())
		{
			Debug.LogWarning("No helpshift!");
			this.master.nanoAudio.ButtonClicked(true);
		}
		else if (this.master.meta.BadAlias())
		{
			EditAvatarWindow.instance.Activate(next);
			this.master.nanoAudio.ButtonClicked(false);
		}
		else
		{
			this.master.nanoAudio.ButtonClicked(false);
			this.master.meta.InitHelpshiftPush(true);
			return true;
		}
		return false;
	}

	public void FaqClicked()
	{
		if (this.CheckHelpshiftClick(new Action(this.FaqClicked)))
		{
			NanoMeta.help.showFAQs(this.GetHelpShiftConfig());
		}
	}

	public void ContactUsClicked()
	{
		if (this.CheckHelpshiftClick(new Action(this.ContactUsClicked)))
		{
			NanoMeta.help.showConversation(this.GetHelpShiftConfig());
		}
	}

	public void ForumClicked()
	{
		Application.OpenURL("http://forum.studio.example/");
	}

	public void FacebookClicked()
	{
		Application.OpenURL("https://www.facebook.com/examplegame");
	}

	public void TwitterClicked()
	{
		Application.OpenURL("https://twitter.com/ExampleGame");
	}

	public void NextTipClicked()
	{
		// Tips come from the loading window's hint sequence, so each call advances it.
		this.tipLabel.text = LoadingWindow.instance.NextHint();
	}

	public void PrevTipClicked()
	{
	}

	public void CreditsClicked()
	{
		// Ignored unless the settings popup is currently active.
		if (!this.master.popups.IsActive(PopupId.settings))
		{
			return;
		}
		this.master.popups.Show(PopupId.creditsPopup, true);
	}

	public void ShowLanguagePopup(bool show)
	{
		this.changeLanguagePopup.SetActive(show);
	}

	public void ChangeLang(string lang)
	{
		// Popups are told about the change only when UpdateLocale reports one. The picker closes
		// in either case.
		if (LS.UpdateLocale(lang))
		{
			this.master.popups.OnLangChanged();
			this.NextTipClicked();
		}
		this.ShowLanguagePopup(false);
	}

	public void ToggleHeroInDashboard()
	{
		this.hideHeroInDashboard = !this.hideHeroInDashboard;
	}

	public void ToggleMistBehindTitans()
	{
		this.titanBackgroundParticles.SetActive(!this.titanBackgroundParticles.activeSelf);
	}

	public void OnSoundValueChanged(bool value)
	{
		if (NanoMeta.debugLogging)
		{
			Debug.Log("-- Settings sounds " + value);
		}
		this.master.nanoAudio.SetMasterSoundsActive(value);
		// The click sound plays after the setting is applied.
		this.master.nanoAudio.ButtonClicked(false);
	}

	public void OnMusicValueChanged(bool value)
	{
		if (NanoMeta.debugLogging)
		{
			Debug.Log("-- Settings music " + value);
		}
		this.master.nanoAudio.SetMasterMusicActive(value);
		this.master.nanoAudio.ButtonClicked(false);
	}

	public void OnReplaysValueChanged(bool value)
	{
		if (NanoMeta.debugLogging)
		{
			Debug.Log("-- Setting master " + value);
		}
		ReplayHub.instance.SetMasterControl(value);
		this.master.nanoAudio.ButtonClicked(false);
	}

	private void EnableDebug(bool forced = false)
	{
		// A non-forced call in a development build only refreshes the HUD and leaves debugMode
		// unchanged. Otherwise debug mode and its indicator are turned on, and the HUD and this
		// window are refreshed.
		if (!forced && this.master.meta.DevelopmentBuild())
		{
			this.master.popups.RefreshHud(true);
		}
		else
		{
			this.master.meta.debugMode = true;
			this.master.metaHud.showDebugIndicatorWhenInDebug = true;
			this.master.popups.RefreshHud(false);
			this.Refresh();
		}
	}

	public void EditAvatarClicked()
	{
		if (!this.master.popups.IsActive(PopupId.settings))
		{
			return;
		}
		this.master.popups.Show(PopupId.editAvatar, true);
	}

	public void ReloadNormalGameClicked()
	{
		this.master.ReloadNormalGame(false);
	}

	public void ResetProgressClicked()
	{
		this.master.ResetProgress();
	}

	public void DebugUnlockAllClicked()
	{
		this.EnableDebug(false);
		this.master.DebugUnlockAll();
	}

	public void DebugEvolveAllClicked()
	{
		Debug.LogError("--- not implemented right now, will be handled later");
	}

	public void DebugLevelsToMaxClicked()
	{
		// Forced, so debug mode is set even in development builds before levels are raised.
		this.EnableDebug(true);
		this.master.pdata.DebugSetAllToLevel(Config.MetaBalance.maxBotLevel, false);
	}

	public void DebugGetTokensClicked()
	{
		this.EnableDebug(false);
		this.master.pdata.DebugGetTokens(200);
		this.master.metaHud.Refresh(false);
	}

	public void DebugLoseMostClicked()
	{
		this.EnableDebug(false);
		// Uses server time so the change lines up with other time-based state.
		this.master.pdata.DebugLoseMost(this.master.meta.ServerTimeNow());
		this.master.metaHud.Refresh(false);
	}

	public void DebugAddHacks()
	{
		foreach (HackForSale hackForSale in this.master.meta.guildHacks)
		{
			if (NanoPart.Exists(hackForSale.hackPartNo))
			{
				// Adds packages[0].forMe of each existing hack part, so every hack must have at
				// least one package.
				NanoPart.AddPart(hackForSale.hackPartNo, hackForSale.packages[0].forMe);
			}
		}
	}

	public void DebugSkipDayClicked()
	{
		this.EnableDebug(false);
		this.master.pdata.DebugJumpDay(this.master.meta.ServerTimeNow());
		this.master.metaHud.Refresh(false);
	}

	public void DebugJumpToMidgameClicked()
	{
		this.EnableDebug(false);
		// Missions are cleared before the jump to midgame.
		TitanMission.ClearAllMissions();
		this.master.DebugJumpToMidgame();
	}

	public void DebugPvpTestClicked()
	{
		this.EnableDebug(false);
		this.master.pdata.DebugPvpSetup();
		// PvP state is cleared after the debug PvP setup is applied to player data.
		this.master.pvp.Clear(true);
	}

	public void DebugEnableDebugMode()
	{
		this.EnableDebug(true);
	}

	public void ToggleDebugIndicator()
	{
		// The HUD is refreshed so the indicator change shows at once.
		this.master.metaHud.showDebugIndicatorWhenInDebug = !this.master.metaHud.showDebugIndicatorWhenInDebug;
		this.master.metaHud.Refresh(false);
	}

	public void DebugClearDefense()
	{
		this.master.pvp.InitNewOwnDefense(true);
	}

	public void ToggleTitanShadows()
	{
		// Switches between hard shadows and none; any other shadow setting becomes hard.
		if (this.titanShadowLight.shadows == LightShadows.Hard)
		{
			this.titanShadowLight.shadows = LightShadows.None;
		}
		else
		{
			this.titanShadowLight.shadows = LightShadows.Hard;
		}
	}

	public Text buildInfoLabel;

	public Text developerInfoLabel;

	public GameObject debugOptionsContainer;

	public GameObject jumpToMidgameContainer;

	public GameObject resetProgressContainer;

	public GameObject reloadSavegameContainer;

	public GameObject switchToDebugContainer;

	public GameObject toggleDebugIndicatorContainer;

	public GameObject replayControlsContainer;

	public GameObject googleButtonsContainer;

	public GameObject googleSignIn;

	public GameObject googleSignOut;

	public Toggle soundToggle;

	public Toggle musicToggle;

	public Toggle replayMasterToggle;

	public static SettingsWindow instance;

	public GameObject contactUsIndicator;

	public Text contactUsCountLabel;

	public Text tipLabel;

	public GameObject nextSubpageLink;

	public GameObject changeLanguagePopup;

	/// <summary>
	/// Last help notification count seen, or -1 right after opening.
	/// </summary>
	private int notifications;

	public GameObject titanBackgroundParticles;

	public Light titanShadowLight;
}
