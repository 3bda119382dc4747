/*
 * Drives startup, the reconnect state and back-key navigation for the game's windows. When no
 * NanoMeta exists yet, Awake sends play to the boot scene; otherwise it initialises the UI in a
 * fixed order and loads the map scene. The map then calls GameMapLoaded, which either starts at
 * once or waits behind the connecting window until ResumeAfterConnecting runs StartAfterInit. From
 * there the player lands in a debug map, the first map, or the main menu with a one-time message
 * or daily reward. The state field tells the first start apart from a reconnect.
 */
using UnityEngine;

// sceneLoader object, doesn't do much anything really after initializing
public class NanoMainLoop : MonoBehaviour {
	public enum State {
		init,
		running,
		reconnect,
		bigFail,
	};
	public State state { get; private set; }
	
	/// <summary>
	/// Uses unscaled time so the one-second delay in Update still passes while time is scaled or
	/// paused.
	/// </summary>
	float reconnectStartedAt;
		
	public bool motdHandled;
	public NanoMeta meta { get; private set; }
	public GameMap map { get; private set; }
	public NanoPlayerData pdata { get; private set; }
	public GameObject rootForPermanent;
	public NanoGameHud hud;
	public PopupManager popups;
	public PlayerDataHud metaHud;
	public TrainerOverlay trainerOverlay;
	public InfoOverlay infoOverlay;
	public MultiplayerWindow pvp;
	public AllianceWindow alliances;
	public static NanoMainLoop instance;
	public NanoStyles styles = null;
	public NanoAudio nanoAudio = null;
	public int helpshiftNotifications;
	
	/// <summary>
	/// The static instance is set before anything else, so other code can reach this object even on
	/// the boot-scene path.
	/// </summary>
	void Awake () {
		instance = this;
		pdata = new NanoPlayerData();
		if (NanoMeta.instance == null) {
			NanoMeta.mapToLoad = null;
			if (NanoMeta.debugLogging) { Debug.Log("Loading game core first"); }
			Application.LoadLevel("nano-boot");
		} else {
			meta = NanoMeta.instance;
			Object.DontDestroyOnLoad(rootForPermanent);
			popups.gameObject.SetActive(true);
			metaHud.gameObject.SetActive(true);
			hud.gameObject.SetActive(false);
			trainerOverlay.gameObject.SetActive(true);
			infoOverlay.gameObject.SetActive(true);

			// these shouldn't depend on connection or pid or any other stuff.
			// keep ordering in check.
			LS.FirstInit(meta);
			hud.gameStats.Init();
			popups.Init();
			hud.Init();
			meta.StartLoading();
			ReplayHub.instance.Init();
			Application.LoadLevel("nano-gamemap");
		}
	}

	void Update () {
		// While reconnecting, finishing synchronous processing resumes play. Otherwise, once the
		// connecting window is no longer connecting and a second has passed, it calls
		// Activate(false) on it.
		if (state == State.reconnect) {
			if (!meta.SynchronousProcessing()) {
				ResumeAfterConnecting();
			} else if (!ConnectingWindow.instance.connecting) {
				if (Time.unscaledTime > reconnectStartedAt + 1.0f) {
					ConnectingWindow.Activate(false);
				}
			}
		}
		
		// implement back key as last pop on the window stack or whatever...
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Escape closes the topmost layer first: overlays, then the pause popup, then pausing
			// a running map, then the loot screen, then stacked popups. On the main menu with
			// nothing stacked, it quits.
			if (infoOverlay.IsActive()) {
				infoOverlay.DismissClicked();
			} else if (trainerOverlay.IsActive()) {
				trainerOverlay.Hide();
			} else if (popups.IsActive(PopupId.paused)) {
				PausePopup.instance.ResumeClicked();
			} else if (map.Running()) {
				PauseClicked();
			} else if (popups.IsActive(PopupId.loot)) {
				// esc doesn't need to make sure-dismiss
				LootWindow.instance.DashboardClicked();
			} else if (popups.previous.Count > 0) {
				// Popups that IsClosable rejects get their own dismiss action instead of the
				// generic close.
				if (IsClosable(popups.ActiveId())) {
					popups.activePopup.CloseMeClick();
				}
				// these shouldn't have same id as main mindow is closable
				else if (popups.IsActive(PopupId.titanUnlockedPopup)) {
					TitanUnlockedPopup.instance.DismissClicked();
				}
				else if (popups.IsActive(PopupId.playerLevel)) {
					PlayerLevelPopup.instance.DismissClicked();
				} else if (popups.IsActive(PopupId.rateThisAppPopup)) {
					RateThisAppPopup.instance.NoThanksClicked();
				}
			} else if (popups.IsActive(PopupId.mainMenu)) {
				Application.Quit();
			} else if (popups.activePopup != null) {
				ExitClicked();
			}
		}
	}
	
	public void didReceiveInAppNotificationCount(string count) 
	{
		helpshiftNotifications = int.Parse(count);
	}
	
	public void didReceiveNotificationCount(string count) 
	{
		helpshiftNotifications = int.Parse(count);
	}
	
	/// <summary>
	/// Lists the popups the back key must not close; every other id counts as closable.
	/// </summary>
	private bool IsClosable(PopupId id) {	// this is used from main loop -- others than those cannot be backtracked
		switch (id) {
		case PopupId.titanUnlockedPopup: 
		case PopupId.rateThisAppPopup: 
		case PopupId.dailyReward: 
		case PopupId.editAvatar:
		case PopupId.enterEmail:
		case PopupId.clickToReconnectPopup:
		case PopupId.pvpSeasonEnd:
		case PopupId.playerLevel:
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Called once the map scene is ready. While initial data is still loading, it only shows the
	/// connecting window, and start waits for ResumeAfterConnecting.
	/// </summary>
	public void GameMapLoaded(GameMap gameMap) {
		map = gameMap;
		NanoMeta.scenesLoaded = true;
		pdata.DoReset();
		SmallItemImage.Prewarm();
		if (meta.LoadingInitialData()) {
			ConnectingWindow.Activate(true);
		}	else {
			StartAfterInit();
		}
	}

	public void AssetDownloadStartedForNewPlayer() {
	}
	
	/// <summary>
	/// The same callback ends both the first load and a reconnect: in init it runs the full start,
	/// otherwise it only returns to running.
	/// </summary>
	public void ResumeAfterConnecting() {
		if (state == State.init) {
			if (NanoMeta.debugLogging) Debug.Log("Continuing after initial server load");
			StartAfterInit();
		} else {
			state = State.running; 
		}
	}
	
	public void ServerConnectionFailed() {
		// During init a failure does not switch to reconnect, so Update's polling covers only
		// connections lost after start.
		if (state != State.init) {			
			state = State.reconnect;
			reconnectStartedAt = Time.unscaledTime;
		}
	}

	public void GoOffline() {
		meta.StartOfflineMode();
		motdHandled = true;
		StartAfterInit();
	}
	
	/// <summary>
	/// Has three start paths: a single debug map, a player still on map 1 sent straight into that
	/// map, or the main menu. The first two mark the message of the day as handled, so it is not
	/// shown later.
	/// </summary>
	private void StartAfterInit() {
		state = State.running;
		if (meta.singleMapMode) {
			if (NanoMeta.debugLogging) Debug.Log("Bootstrapping from map '" + NanoMeta.mapToLoad + "', load that in devel mode...");
			meta.debugMode = true;
			motdHandled = true;
			map.LoadOfflineMap();
		} else if (pdata.lastOpenMapNo == 1) {
			if (NanoMeta.debugLogging) Debug.Log("Player has not finished initial things, load map.." + pdata.lastOpenMapNo);
			map.SetActiveMap(pdata.LastMapToPlay(), null);
			map.LoadLevel(GameMap.MapLoadType.normal);
			motdHandled = true;
		} else {
			if (NanoMeta.debugLogging) Debug.Log("Normal startup, all done...");
			AfterAllLoaded();
		}
	}

	private void AfterAllLoaded() {
		nanoAudio.FadeInMusic(nanoAudio.music.menuAmbient);
		StoreHub.instance.GameReadyForStore();
		if (!pdata.InTutorial()) {
			meta.InitNotifications();
		}
		popups.Show(PopupId.mainMenu);
		// Only one of the message and the daily reward shows here; closing the motd popup reaches
		// HandleDailyRewards through PopupClosed.
		if (!motdHandled) {	// onetime json passed from backend at boot
			if (meta.HasMotd()) {
				popups.Show(PopupId.motd, true);
			} else {
				HandleDailyRewards();
			}
			motdHandled = true;
		}
	}
	
	public void HandleDailyRewards() {
		if (pdata.HasDailyTokensToClaim(meta.ServerTimeNow())) {
			popups.Show(PopupId.dailyReward, true);
		}	
	}
	
	/// <summary>
	/// A server time of 0 counts as not yet known, and debug mode skips all three waits.
	/// </summary>
	public bool ShouldWaitBackend() {			// while this true, no gameplay is allowed
		return !meta.debugMode && 
			(pdata.shouldSerialize || meta.IsSyncingSave() || meta.ServerTimeNow() == 0);
	}
	
	public void PopupClosed(PopupId id) {
		if (id == PopupId.paused) {
			map.SetPaused(false);
		} else if (id == PopupId.outOfEnergy) {
			if (map.activeWorld == null) {
				popups.Show(PopupId.mapSelection);
			}
		} else if (id == PopupId.openChest || id == PopupId.newUnlock) {
			metaHud.Refresh(false);
		} else if (id == PopupId.achievements) {
			pdata.CleanClaimedMissions();
		} else if (id == PopupId.loot) {
			metaHud.Refresh(false);
		} else if (id == PopupId.inventory) {
			metaHud.Refresh(false);
		} else if (id == PopupId.motd) {
			HandleDailyRewards();
		}
		// Every close, matched above or not, asks for a lazy save.
		meta.TriggerLazySave();
	}
	
	private void PostReset(bool nukeMultiplayer = false) {
		pvp.Clear(nukeMultiplayer);	// delete cached data, info might become stale
		metaHud.Refresh(true);
	}

	public void ResetProgress() {
		meta.ResetMeta();
		pdata.DoReset();
		MapSelection.instance.ResetWorld();
		pvp.Clear(true);
		trainerOverlay.Reset();
		map.InitForNewPlayer();
		map.SetActiveMap(pdata.LastMapToPlay(), null);
		map.LoadLevel(GameMap.MapLoadType.normal);
	}

	public void DebugUnlockAll() {
		Debug.Log("## full debug reset to all");
		meta.debugMode = true;
		pdata.UnlockAll();
		PostReset(true);
	}
	
	/// <summary>
	/// Returns state to init so the next ResumeAfterConnecting runs the full start again. Clearing
	/// motdHandled lets the message or daily reward show again.
	/// </summary>
	public void ReloadNormalGame(bool alsoLogin) {
		if (NanoMeta.debugLogging) {
			Debug.Log("### reload normal game ###");
		}
		motdHandled = false;
		map.TurnOff();
		hud.UnloadMap();
		popups.Hide();
		state = State.init;
		trainerOverlay.Hide();
		infoOverlay.DismissClicked();
		
		meta.ReloadSavegame(alsoLogin);
		ConnectingWindow.Activate(true);
	}
	
	public void ForcedUpdate() {
		map.TurnOff();
		hud.UnloadMap();
		popups.Show(PopupId.motd);
	}

	public void DebugJumpToMidgame() {
		if (!meta.developer) {
			meta.debugMode = true;
		}
		pdata.JumpToMidgame();
		PostReset();
	}
	
	/// <summary>
	/// Warp and defense take priority over the normal map flow. Otherwise a finished map that was
	/// not aborted resets the active map, then returns to the main menu when lastOpenMapNo is 2 or,
	/// outside the tutorial, equals the last training map.
	/// </summary>
	public void OpenNextMapSelection(bool asAbort) {
		if (map.inWarp) {
			// abort from warp can't be called.
			popups.Show(PopupId.warpEntry);
		} else if (map.activeDefense != null) {	// defend reward ends defense -> back to my map
			popups.Show(map.activeDefense.IsRevenge() ? PopupId.defenseHistory : PopupId.pvpArena);
		} else {
			if (!asAbort) {
				map.ResetActiveMap();
			}
			// main menu can skip this anyway, needs to be customized for 'training grounds' 
			if (!asAbort && (pdata.lastOpenMapNo - 1 == 1 || 
				(pdata.lastOpenMapNo == NanoWorld.lastTrainingMapNo && !pdata.InTutorial()))) {
				popups.Show(PopupId.mainMenu);
			} else {
				popups.Show(PopupId.mapSelection);
			}
		}
	}
	
	public PopupId ReturnFromInventoryWhenFromLoot() {
		if (PlanningWindow.FindingLoot()) {
			return PopupId.mainMenu;
		}
		if (map.InMultiplayer()) {
			return PopupId.pvpArena;
		}
		return map.inWarp ? PopupId.warpEntry : PopupId.mapSelection;
	}

	public void ExitClicked() {
		// window-specific back() can call small dialogs to check if modification done...
		popups.activePopup.BackButtonClicked();
	}
	
	/// <summary>
	/// Checks each reason for a notice but skips the one whose window is already open, so the shop
	/// does not alert about fresh merchandise. Outside the tutorial checks, the help notification
	/// count is tested in every case.
	/// </summary>
	public bool AlertToReturnToMainMenu() {	// when dismissing the planning window, maybe show something if loot window available
		int serverTimeNow = meta.ServerTimeNow();
		PopupId id = popups.ActiveId();
		if (id == PopupId.findResultsPopup || id == PopupId.premiumShop) {
			return false;
		}
		
		if (!pdata.InTutorial()) {
			if (id != PopupId.shop && pdata.freshMerchandise) {
				return true;
			}
			if (id != PopupId.shop && pdata.TicketsToGet(serverTimeNow, true)) {	// needs server tick
				return true;	// tickets available
			}
			if (id != PopupId.inventory && pdata.InventoryHiliteNeeded()) {
				return true;
			}
			if (id != PopupId.achievements) {
				if (pdata.FulfilledMissions() > 0 || pdata.FreshMissions() > 0) {
					return true;
				}
			}
			if (id != PopupId.pvpArena && id != PopupId.loot && pvp.SeasonToClaim()) {
				return true;
			}
			if (id != PopupId.alliance && alliances.ShouldAlert()) {
				return true;
			}
		}
		if (id != PopupId.settings && NanoMeta.help != null && NanoMeta.help.getNotificationCount(false) > 0) {	// empty counts ok
			return true;
		}
		return false;
	}

	public void PauseClicked() {
		map.SetPaused(true);
		popups.Show(PopupId.paused);
	}
	
	public void CancelBoostClicked() {
		map.EndBoostTargeting();
	}
}
