/*
 * Results screen after an attack. Activate shows the popup and defers DoAwardLoot, which computes
 * XP, warp shards, trophies, cash and part drops from the play record. It fills reward icon slots
 * in order, records map progress and sets which navigation buttons are visible. The awarding flag
 * blocks a second award until AllDone clears it. The navigation handlers all go through AllDone,
 * which also ends the replay recording and clears the first-window request.
 */
using UnityEngine;
using UnityEngine.UI;

public class LootWindow : PanelWindow
{
	public NanoButton dashboardButton;
	public NanoButton shareVideoButton;
	public NanoButton restartButton;
	public NanoButton nextButton;
	public NanoButton starmapButton;
	public NanoButton inventoryButton;
	public GameObject inventoryAlertIndicator;
	public NanoButton retryButton;
	public NanoButton backToEditButton;
	public NanoButton giveUpButton;
	public GameObject dashboardAlertIndicator;
	public Animator victoryAnimator;
	public GameObject victoryMainGraphics;
	public GameObject defeatMainGraphics;
	public PlanetGraphics planetGraphics;
	public Collection[] partIconsCollections;
	public GameObject[] starStuff;
	

	NanoLevelMap playedMap;

	[System.NonSerialized]
	public bool showXp;

	bool tutorialWin;
	bool warpLoot;
	int cashGain;
	int cashAtStart;
	int oldStarsInMap;
	int newStarsInMap;

	public static LootWindow instance;

	/// <summary>
	/// True from the start of awarding until AllDone, which keeps loot from being granted twice.
	/// </summary>
	public bool awarding { get; private set;}

	public override void Prepare()
	{
		instance = this;
		awarding = false;
		base.Prepare();
	}

	protected override void ExtraShow()
	{
		showTotalStars = !master.pdata.InTutorial() && master.map.TotalStarsMatter();
	}

	public void Activate()
	{
		if (NanoMeta.debugLogging)
			Debug.Log("Activate loot.. activeMap " + master.map.activeMap.mapId + " popup " + master.popups.ActiveId() );

		master.popups.Show(PopupId.loot, false);
		// Awarding is deferred through Invoke rather than called straight after showing the popup.
		Invoke("DoAwardLoot", 0f);
	}

	void DoAwardLoot()
	{
		if (awarding)
		{
			Debug.LogWarning("Calling award loot for the second time, ignored");
			return;
		}
		master.map.TurnOff();

		awarding = true;
		tutorialWin = master.map.activeMap.IsTraining();
		warpLoot = master.map.inWarp;
		cashGain = 0;
		cashAtStart = master.pdata.cash;
		playedMap = master.map.activeMap;
		var isMultiplayer = playedMap.IsMultiplayer();
		var defense = master.map.TestingOwnDefense();
		// Part drops apply only to normal single-player maps, not to warp or multiplayer.
		var gettingLoot = !warpLoot && !isMultiplayer;

		PlayRecord rec = master.map.record;

		planetGraphics.Init(rec.worldNo);

		showXp = false;
		oldStarsInMap = 0;
		// The record's star count is read here; oldStarsInMap is taken from the map before WinMap
		// below can update it.
		newStarsInMap = rec.stars;

		oldStarsInMap = master.map.activeMap.stars;
		master.metaHud.SetTargetCash(cashAtStart);
		if (newStarsInMap > oldStarsInMap && !isMultiplayer && !warpLoot)
		{
			master.metaHud.SetTargetStars(master.pdata.totalStarmapStars);
		}
		master.metaHud.SetTargetXpBar(master.pdata.PlayerLevel(), master.pdata.PlayerCurrentXpPercent());
		shareVideoButton.gameObject.SetActive(ReplayHub.instance.IsRecording());

		var fullThreat = isMultiplayer ? master.map.activeDefense.Threat() : playedMap.Threat();
		var rewardTier = playedMap.RewardTier();

		string gain = string.Empty;

		// Next free reward icon slot; each award increments it, so icons fill slots 0, 1, 2 in
		// award order.
		int totalRewardsShown = 0;

		// raw xp

		if (rec.farmed)
		{
			AnalyticsHub.TrackMetaEvent(AnalyticsHub.EVENT_FARM, rec.mapId);
		}
		else if (!defense)
		{
			int xp = Config.MetaBalance.XpFromMap(fullThreat, rec.stars);
			if (xp > 0)
			{
				master.pdata.AddXp(xp);
				InitRewardIcon(totalRewardsShown++, 60, xp);
				
			}
			
		}

		if (rec.won)
		{
			master.nanoAudio.Play(master.nanoAudio.ui.gameWon, NanoAudio.ChannelType.Ui);
		}
		else
		{
			master.nanoAudio.Play(master.nanoAudio.ui.gameLost, NanoAudio.ChannelType.Ui);
		}

		if (warpLoot)
		{
			if (rec.won)
			{

				// Shards depend on how many warp maps were won this time and on the stars earned.
				var shardsWon = Config.MetaBalance.WarpShardsFromWin(master.pdata.warpMapsWonThisTime, rec.stars);
				NanoPart.AddPart(NanoPart.Core.warp_shard, shardsWon);
				InitRewardIcon(totalRewardsShown++, (int)NanoPart.Core.warp_shard, shardsWon);
			}
		}
		else if (isMultiplayer)
		{
			if (!defense)
			{
				if (rec.won)
				{
					master.pdata.WinMap(rec.world, rec.lmap, rec.stars, false);
					InitRewardIcon(totalRewardsShown++, (int)NanoPart.Core.trophies, master.map.activeDefense.lastAttackerTrophyMod);
				}

				// PvP cash is paid even on a loss; it is based on threat and stars.
				cashGain = Config.MetaBalance.CashFromPvpMatch(fullThreat, rec.stars);
				gain = AnalyticsHub.GAIN_PVP_MAPPLAY;

			}
		}
		else
		{
			cashGain = Config.MetaBalance.CashFromMapPlay(rewardTier, rec.stars, rec.farmed);
			gain = rec.farmed ? AnalyticsHub.GAIN_FARM_MAPPLAY : AnalyticsHub.GAIN_NORMAL_MAPPLAY;
		}

		if (cashGain > 0)
		{
			InitRewardIcon(totalRewardsShown++, 1 /* Part.COIN_INDEX */, cashGain);
			master.pdata.AwardCash(cashGain, gain);
		}

		if (gettingLoot && rec.won)
		{
			var drop = master.pdata.GetNextDrop(rec.mapNo);
			if (drop > 0)
			{
				InitRewardIcon(totalRewardsShown++, drop, 1);
				NanoPart.AddPart(drop, 1);
			}
		}


		// hide all other prepared objects
		while (totalRewardsShown < partIconsCollections.Length)
			partIconsCollections[totalRewardsShown++].gameObject.SetActive(false);

		NanoBotModel[] bots = rec.itemsInUse.HeroesAsArray();

		if (rec.won && !isMultiplayer && !rec.farmed)
		{
			// Computed before WinMap, because it depends on the map still having 0 stars and being
			// the last open map.
			var recalculateActiveMap = !warpLoot && master.map.activeMap.stars == 0 && rec.mapNo == master.pdata.lastOpenMapNo;
			master.pdata.WinMap(rec.world, rec.lmap, newStarsInMap, warpLoot);
			if (recalculateActiveMap)
			{
				// If winning opened a later map, that map becomes active; otherwise the active map
				// is reset.
				if (master.pdata.lastOpenMapNo > rec.mapNo)
					master.map.SetActiveMap(NanoWorld.FindMapByNo(master.pdata.lastOpenMapNo));
				else
					master.map.ResetActiveMap();
			}
		}

		// cannot drop a big bot twice on those maps. it is very easy to get a bot dropped - simply win the first attempt. so.. don't.
		if (!defense && !rec.farmed)
		{
			for (int i = 0; i < bots.Length; i++)
			{
				var bot = bots[i];
				// Only elite bots with a drop turn are recorded.
				if (bot.Elite() && bot.turnDropped > 0)
				{
					master.pdata.HeroUsedInBattle(bot, rec.won);
				}
			}
		}

		if (!tutorialWin && !defense)
		{
			Achievement.AttackOver(rec, master.pdata);
		}

		// && binds tighter than ||, so any warp result gives Next, and PvP attacks give it on a
		// win or a revenge match.
		var nextAfterWarpOrPvp =
			warpLoot || isMultiplayer && !defense &&
			(rec.won || master.map.activeDefense.IsRevenge());
		
		bool showNextButton = nextAfterWarpOrPvp || gettingLoot && rec.won && TrainerOverlay.ShouldGoToDashboardAsNextInLoot(rec.mapNo);
		nextButton.gameObject.SetActive(showNextButton);

		// A wanted part number above 0 means an equip flow is pending, so Inventory replaces
		// Starmap.
		var showEquipButtons = EquipPopup.instance.wantedPartNo > 0;

		starmapButton.gameObject.SetActive(!showNextButton && gettingLoot && !showEquipButtons);
		inventoryButton.gameObject.SetActive(!showNextButton && gettingLoot && showEquipButtons);
		if (showEquipButtons)
		{
			inventoryAlertIndicator.SetActive(EquipPopup.instance.HasWanted());
		}

		// Restart is hidden in warp; it is shown for defense tests and for single-player maps,
		// except wins that should go on to the dashboard.
		restartButton.gameObject.SetActive(!warpLoot && (defense || (!isMultiplayer && !(TrainerOverlay.ShouldGoToDashboardAsNextInLoot(rec.mapNo) && rec.won))));
		retryButton.gameObject.SetActive(!rec.won && (!defense) && !warpLoot && isMultiplayer);
		backToEditButton.gameObject.SetActive(defense);
		giveUpButton.gameObject.SetActive(isMultiplayer && (!defense && !rec.won) && !showNextButton);
		dashboardButton.gameObject.SetActive(!defense);

		dashboardAlertIndicator.SetActive(master.AlertToReturnToMainMenu());
		victoryMainGraphics.SetActive(rec.won);
		defeatMainGraphics.SetActive(!rec.won);
		master.pdata.UpdateBotFlags();
		master.pdata.shouldSerialize = true;
		victoryAnimator.speed = 1f;

		for (int i = 0; i < starStuff.Length; i++)
		{
			starStuff[i].SetActive(!rec.farmed && !tutorialWin);
		}
		// The replay keeps recording for 5 seconds into the results.
		Invoke("StopRecording", 5f);
	}

	void StopRecording()
	{
		ReplayHub.instance.StopRecording();
	}

	void InitRewardIcon(int idx, int partNo, int count)
	{
		partIconsCollections[idx].gameObject.SetActive(true);
		partIconsCollections[idx].GetFirstObject<PartIcon>().Init(partNo, false, count, false, 2, 1);
	}

	public void RewardsShownEvent()
	{
		master.metaHud.ResetTargets();
		master.metaHud.Refresh(false);
		if (master.pdata.NeedPlayerLevelCatchup())
		{
			PlayerLevelPopup.Activate(null);
		}
	}

	/// <summary>
	/// Animation events stop the victory animation on the star that matches the stars earned, for
	/// example at star 2 for a 2-star result.
	/// </summary>
	public void AnimEventStar1()
	{
		if (newStarsInMap == 1)
			victoryAnimator.speed = 0;
	}

	public void AnimEventStar2()
	{
		if (newStarsInMap == 2)
			victoryAnimator.speed = 0;
	}

	/// <summary>
	/// Every exit path runs this; clearing awarding allows the next DoAwardLoot.
	/// </summary>
	public void AllDone()
	{
		master.popups.Hide();
		awarding = false;

		Time.timeScale = 1;
		ReplayHub.instance.FinishRecording();

		master.metaHud.ResetTargets();
		master.meta.firstWindow = string.Empty;
	}

	void GoTo(PopupId id)
	{
		AllDone();
		master.popups.Show(id, false);
	}

	public void NextClicked()
	{
		if (!master.popups.IsActive(PopupId.loot))
			return;

		AllDone();
		master.OpenNextMapSelection(false);
	}

	public void StarmapClicked()
	{
		if (!master.popups.IsActive(PopupId.loot))
			return;

		GoTo(PopupId.mapSelection);
	}

	public void RestartClicked()
	{
		if (!master.popups.IsActive(PopupId.loot))
			return;

		if (playedMap == null)
			return;

		// Restores the played map with its defense and warp state before AllDone clears the loot
		// screen.
		master.map.SetActiveMap(playedMap, master.map.activeDefense, warpLoot);
		AllDone();
		master.pdata.UpdateEnergies(master.meta.ServerTimeNow());
		master.map.PrepareLevel();
	}

	public void RetryClicked()
	{
		// Same path as restart; only the button shown differs.
		RestartClicked();
	}

	public void BackToEditClicked()
	{
		if (!master.popups.IsActive(PopupId.loot))
			return;

		AllDone();
		master.map.StartConfigure();
	}

	public void GiveUpClicked()
	{
		if (!master.popups.IsActive(PopupId.loot))
			return;

		// The match is skipped before the arena opens.
		master.pvp.SkipMatch(false);
		GoTo(PopupId.pvpArena);
	}

	public void DashboardClicked()
	{
		if (!master.popups.IsActive(PopupId.loot))
			return;

		AllDone();
		master.popups.Show(PopupId.mainMenu, false);
	}

	public void InventoryClicked()
	{
		if (!master.popups.IsActive(PopupId.loot))
			return;

		AllDone();
		Inventory.instance.Activate(PopupId.mainMenu, true);
	}

	public void ShareVideoClicked()
	{
		if (NanoMeta.debugLogging)
			Debug.Log("ShareVideoClicked");
		
		if (ReplayHub.instance.CanShare())
		{
			ReplayHub.instance.StartSharing();
			shareVideoButton.gameObject.SetActive(false);
		}
	}

	public void BotClicked(NanoBotModel model)
	{
		if (NanoMeta.debugLogging)
			Debug.Log(">>> activate " + model.btype);
	}
}
