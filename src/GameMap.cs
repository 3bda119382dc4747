using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The battle board of scene "nano-gamemap". It stays loaded while the map scenes named by the map
/// data come and go, keeps one occupier for every square, runs the battle in turns and hands the
/// result on to the windows.
/// </summary>
public class GameMap : MonoBehaviour {

	public enum MapLoadType {
		normal, configure, replay
	}

	enum State {
		off, loading, planning, aboutToStart, running, ended, configuring, replay
	}

	enum Targeting {
		none, drop, attack
	}

	public const int TURNS_PER_SECOND = 10;
	public const float TURNS_PER_SECOND_FLOAT = TURNS_PER_SECOND;
	public const int XSIZE = 40;
	public const int YSIZE = 60;

	public static bool useHeroes = true;
	public static bool twoPointNavigation = false;

	// Bots of one side on the field at once, their corpses included.
	static readonly int MAX_BOTS_PER_SIDE = 200;
	static readonly int POOL_STEP = 50;
	// Share of home health left when the last chance is offered, once a battle.
	static readonly float LAST_CHANCE_HEALTH = 0.1f;

	// Set in the scene
	public GameObject nanoBotPrefab;
	public Transform nanoBotField;
	public GameObject ingameReusedContents;
	public MapConfigure mapConfigure;

	public NanoMainLoop master { get; private set; }
	public GameStats gameStats { get { return master.hud.gameStats; } }
	public MapRoot mapRoot { get; private set; }
	public RefGrid refGrid { get; private set; }
	public System.Random rnd { get; private set; }
	public int turn { get; private set; }

	public NanoLevelMap activeMap { get; private set; }
	public NanoWorld activeWorld { get; private set; }
	public PlayerDefense activeDefense { get; private set; }
	public bool inWarp { get; private set; }

	public NanoController player { get; private set; }
	public NanoController enemy { get; private set; }
	public Building[] buildings { get; private set; }
	public EnemyHeroDeploy[] enemyHeroDeploys { get; private set; }
	public NanoBot[] nanoBots { get; private set; }
	public List<NanoBot> heroes { get; private set; }

	public PlayRecord record { get; private set; }
	public bool gameEndedToVictory { get; private set; }
	public int lastPlayedMapNo { get; private set; }
	public int retryNumber { get; private set; }
	public float scrapInflationMultiplier { get; private set; }
	public float playerHomeDamageTaken;

	public Pos currentPlayerTargetPos;
	public Pos lastTouchPos;

	State state;
	MapLoadType loadType;
	string loadingScene;
	string loadedScene;
	bool paused;
	float turnClock;

	Occupier[,] occupiers;
	// Whether the bot in the same pool slot counts in its controller's botCount.
	bool[] counted;
	WallPiece[] walls;
	List<Breakable> breakables;
	int mapBreakables;
	Cloud[] clouds;
	Pos[] permanentScraps;

	RangeGrid playerGrid;
	RangeGrid secondGrid;
	RangeGrid enemyGrid;
	Pos secondTargetPos;
	bool nextTouchIsSecond;

	Pos handledTouchPos;
	bool dragging;

	HeroBoostTargeting boostTargeting;
	Targeting targeting;
	NanoBotModel targetingModel;
	int heroCooldownFrom;
	int heroCooldownUntil;

	int bonusCaptured;
	int nukeTurn;
	bool lastChanceOffered;

	RangeGrid beaconGrid;
	NanoBot beaconHero;
	Pos beaconPos;
	int beaconUntil;
	bool beaconLuresEnemy;
	float beaconReach;

	void Awake() {
		master = NanoMainLoop.instance;
		// The board outlives the map scenes it loads.
		Transform top = transform;
		while (top.parent != null) {
			top = top.parent;
		}
		Object.DontDestroyOnLoad(top.gameObject);

		refGrid = new RefGrid();
		occupiers = new Occupier[XSIZE, YSIZE];
		rnd = new System.Random(0);
		player = new NanoController(false);
		enemy = new NanoController(true);
		heroes = new List<NanoBot>();
		nanoBots = new NanoBot[0];
		counted = new bool[0];
		ClearFieldObjects();
		record = new PlayRecord();
		scrapInflationMultiplier = 1f;
		playerGrid = new RangeGrid(refGrid);
		secondGrid = new RangeGrid(refGrid);
		enemyGrid = new RangeGrid(refGrid);
		beaconGrid = new RangeGrid(refGrid);
		currentPlayerTargetPos = Pos.outOfField;
		secondTargetPos = Pos.outOfField;
		lastTouchPos = Pos.outOfField;
		handledTouchPos = Pos.outOfField;

		GameObject targetingObject = new GameObject("HeroBoostTargeting");
		targetingObject.transform.SetParent(transform);
		boostTargeting = targetingObject.AddComponent<HeroBoostTargeting>();

		master.GameMapLoaded(this);
	}

	/// <summary>
	/// Touches arrive as a new lastTouchPos. The clock runs TURNS_PER_SECOND turns a game second
	/// while the battle runs; slowed time slows it too.
	/// </summary>
	void Update() {
		if (lastTouchPos != handledTouchPos) {
			handledTouchPos = lastTouchPos;
			Touched(lastTouchPos);
		}
		if (!Running()) {
			return;
		}
		turnClock += Time.deltaTime * TURNS_PER_SECOND_FLOAT;
		while (turnClock >= 1f && Running()) {
			turnClock -= 1f;
			RunTurn();
		}
	}

	void Touched(Pos pos) {
		if (IsOut(pos)) {
			return;
		}
		if (state == State.configuring) {
			// One touch picks an entity up, the next one puts it down there.
			mapConfigure.ConfigureButtonDown();
			if (dragging) {
				mapConfigure.ConfigureButtonUp();
			}
			dragging = !dragging;
		} else if (state == State.running) {
			if (targeting != Targeting.none) {
				FinishTargeting(pos);
			} else if (twoPointNavigation && nextTouchIsSecond) {
				secondTargetPos = pos;
				nextTouchIsSecond = false;
			} else {
				currentPlayerTargetPos = pos;
				nextTouchIsSecond = twoPointNavigation;
			}
		}
	}

	// ------
	// Maps
	// ------

	public void SetActiveMap(NanoLevelMap lmap, PlayerDefense activeDefense = null, bool warpLoot = false) {
		if (lmap == null) {
			// e.g. past the last map: the last map to play is used instead
			ResetActiveMap();
			return;
		}
		activeMap = lmap;
		activeWorld = lmap.world;
		this.activeDefense = activeDefense;
		// Warp maps are campaign maps, played from the warp entry screen.
		inWarp = warpLoot || master.popups.IsActive(PopupId.warpEntry);
	}

	public void ResetActiveMap() {
		activeMap = master.pdata.LastMapToPlay();
		activeWorld = activeMap.world;
		activeDefense = null;
		inWarp = false;
	}

	public void InitForNewPlayer() {
		TurnOff();
		activeDefense = null;
		inWarp = false;
		lastPlayedMapNo = 0;
		retryNumber = 0;
		gameEndedToVictory = false;
		record = new PlayRecord();
	}

	/// <summary>
	/// A map already on the board is prepared again; any other map scene is loaded first.
	/// </summary>
	public void LoadMap(NanoLevelMap lmap) {
		SetActiveMap(lmap);
		if (MapLoaded()) {
			PrepareLevel();
		} else {
			LoadLevel(MapLoadType.normal);
		}
	}

	/// <summary>
	/// Loads the scene of the active map; MapRoot.Start hands it back through LevelLoaded.
	/// </summary>
	public void LoadLevel(MapLoadType loadType = MapLoadType.normal) {
		StartLoading(activeMap.sceneName, loadType);
		if (loadType == MapLoadType.normal) {
			master.popups.Show(PopupId.gamePlanning);
		} else {
			master.popups.Show(PopupId.loading);
		}
	}

	/// <summary>
	/// Single-map mode: the map scene opened directly is loaded and played as a local test map.
	/// </summary>
	public void LoadOfflineMap() {
		activeMap = null;
		activeWorld = null;
		activeDefense = null;
		inWarp = false;
		StartLoading(NanoMeta.mapToLoad, MapLoadType.normal);
	}

	void StartLoading(string sceneName, MapLoadType loadType) {
		TurnOff();
		ReleaseAllBots();
		this.loadType = loadType;
		mapRoot = null;
		loadedScene = null;
		loadingScene = sceneName;
		state = State.loading;
		if (NanoMeta.debugLogging) {
			Debug.Log("Loading map scene " + sceneName + " for " + loadType);
		}
		Application.LoadLevel(sceneName);
	}

	public void LevelLoaded(MapRoot root) {
		mapRoot = root;
		loadedScene = loadingScene;
		if (activeMap == null) {
			activeMap = NanoLevelMap.LocalTestMap(root);
			activeWorld = activeMap.world;
			loadedScene = activeMap.sceneName;
		}
		nanoBotField.position = root.mapObjectsRoot.position;
		GatherFieldObjects(root);
		if (loadType == MapLoadType.configure) {
			StartConfigure();
		} else if (loadType == MapLoadType.replay) {
			StartReplay();
		} else {
			PrepareLevel();
		}
	}

	void GatherFieldObjects(MapRoot root) {
		if (CheckForGridOccupier.instance != null) {
			CheckForGridOccupier.instance.FindAndMarkOccupiers();
		}
		walls = root.GetComponentsInChildren<WallPiece>();
		breakables = new List<Breakable>(root.GetComponentsInChildren<Breakable>());
		mapBreakables = breakables.Count;
		clouds = root.GetComponentsInChildren<Cloud>();
		buildings = root.GetComponentsInChildren<Building>();
		enemyHeroDeploys = root.GetComponentsInChildren<EnemyHeroDeploy>();
		for (int i = 0; i < enemyHeroDeploys.Length; i++) {
			enemyHeroDeploys[i].StoreOriginalPos();
		}
		PermanentScrap[] scraps = root.GetComponentsInChildren<PermanentScrap>();
		permanentScraps = new Pos[scraps.Length];
		for (int i = 0; i < scraps.Length; i++) {
			permanentScraps[i] = MapRoot.ToPos(scraps[i].transform);
		}
	}

	public bool MapLoaded() {
		return mapRoot != null && state != State.loading && activeMap != null && loadedScene == activeMap.sceneName;
	}

	/// <summary>
	/// After another scene replaced the map scene, the next LoadMap loads it again.
	/// </summary>
	public void InvalidateLoadedMap() {
		TurnOff();
		ReleaseAllBots();
		mapRoot = null;
		loadedScene = null;
		ClearFieldObjects();
	}

	void ClearFieldObjects() {
		buildings = new Building[0];
		enemyHeroDeploys = new EnemyHeroDeploy[0];
		walls = new WallPiece[0];
		breakables = new List<Breakable>();
		mapBreakables = 0;
		clouds = new Cloud[0];
		permanentScraps = new Pos[0];
	}

	public void Show(bool show) {
		if (mapRoot != null) {
			mapRoot.Show(show);
		}
		nanoBotField.gameObject.SetActive(show);
	}

	/// <summary>
	/// Stops whatever the board is doing; the map scene stays loaded so it can be played again.
	/// </summary>
	public void TurnOff() {
		CancelInvoke();
		State was = state;
		if (state != State.loading) {
			state = State.off;
		}
		paused = false;
		if (targeting != Targeting.none) {
			EndBoostTargeting();
		}
		Time.timeScale = 1f;
		if (was == State.replay) {
			MatchReplay.instance.StopReplayPlayback();
			ingameReusedContents.SetActive(true);
		} else if (was == State.configuring) {
			master.hud.SetConfigureState(false);
		}
		master.hud.Show(false);
	}

	// ------
	// Planning and battle
	// ------

	/// <summary>
	/// Sets the loaded map up for a new battle and shows the planning window.
	/// </summary>
	public void PrepareLevel() {
		SetForPlanning();
		if (mapRoot == null) {
			// loading: LevelLoaded comes back here
			return;
		}
		if (master.popups.IsActive(PopupId.gamePlanning)) {
			// already shown (the map loading under it, or the arena's next target): its header
			// refreshed and the loaded map handed on
			PlanningWindow.instance.Refresh();
			PlanningWindow.MapRootLoaded();
		} else {
			master.popups.Show(PopupId.gamePlanning);
		}
	}

	/// <summary>
	/// Back to planning from a window opened over it; the planning window is shown by the caller.
	/// </summary>
	public void SetForPlanning() {
		if (mapRoot == null) {
			LoadLevel(MapLoadType.normal);
			return;
		}
		state = State.planning;
		ResetBoard();
	}

	public bool InPlanning() {
		return state == State.planning;
	}

	/// <summary>
	/// Deploy: the energy is paid, the board is set up with the loadout chosen and the countdown
	/// starts; CountdownDone starts the attack.
	/// </summary>
	public void PlanningDone() {
		if (state != State.planning) {
			return;
		}
		NanoPlayerData pdata = master.pdata;
		int now = master.meta.ServerTimeNow();
		for (int i = 0; i < EnergyNeededToAttack(); i++) {
			if (UsePvpEnergy()) {
				pdata.UsePvpEnergy(now);
			} else {
				pdata.UseEnergy(now);
			}
		}
		ResetBoard();

		record = new PlayRecord();
		record.Init(activeWorld, activeMap, pdata, player.hackNo);
		if (inWarp) {
			record.gameMode = PlayRecord.MODE_WARP;
			record.entryPage = PlayRecord.ENTRY_WARP;
		} else if (InMultiplayer()) {
			record.gameMode = PlayRecord.MODE_PVP;
			record.entryPage = activeDefense.IsRevenge() ? PlayRecord.ENTRY_REVENGE : PlayRecord.ENTRY_ATTACK;
		} else if (PlanningWindow.FindingLoot()) {
			record.entryPage = PlayRecord.ENTRY_INVENTORY;
		}

		state = State.aboutToStart;
		master.popups.Hide();
		master.hud.Show(true);
		master.hud.PrepareForAttack();
		master.hud.StartCountdown();
	}

	public bool AboutToStart() {
		return state == State.aboutToStart;
	}

	public void CountdownDone() {
		StartAttack();
	}

	public void StartAttack() {
		if (state != State.aboutToStart) {
			return;
		}
		state = State.running;
		paused = false;
		turnClock = 0f;
		if (UsePvpEnergy()) {
			MatchReplay.instance.StartNewRecording(activeMap);
		} else {
			MatchReplay.instance.DisableRecording();
		}
		Achievement.StartAttack(InMultiplayer());
		master.hud.StartAttack();
		mapRoot.StartAttack();
		if (player.home != null) {
			player.home.EnablePlayerBaseAnimation();
		}
	}

	public bool Running() {
		return state == State.running && !paused;
	}

	public bool GamePlayed() {
		return state == State.running;
	}

	public void SetPaused(bool paused) {
		this.paused = paused;
	}

	/// <summary>
	/// Normal speed again, or the slowed speed while a titan is being aimed.
	/// </summary>
	public void ResumeSpeed() {
		Time.timeScale = targeting != Targeting.none ? Config.Map.boostTargetingSpeedModifier : 1f;
	}

	public int SecondsLeft() {
		int limit = TimeLimitSeconds();
		if (limit <= 0) {
			return 0;
		}
		return Mathf.Max(0, Mathf.CeilToInt(limit - turn / TURNS_PER_SECOND_FLOAT));
	}

	public float PercentageTimeLeft() {
		int limit = TimeLimitSeconds();
		if (limit <= 0) {
			return 1f;
		}
		return Mathf.Clamp01(1f - turn / (limit * TURNS_PER_SECOND_FLOAT));
	}

	int TimeLimitSeconds() {
		return InMultiplayer() ? Config.Map.timeLimitInSecondsInMultiplayer : Config.Map.timeLimitInSeconds;
	}

	public bool InMultiplayer() {
		return activeDefense != null && activeMap != null && activeMap.IsMultiplayer();
	}

	public bool TestingOwnDefense() {
		return activeDefense != null && activeDefense.IsOwn();
	}

	public bool UsePvpEnergy() {
		return InMultiplayer() && !TestingOwnDefense();
	}

	public int EnergyNeededToAttack() {
		// Warp runs on lives, and testing an own defense is free.
		return (inWarp || TestingOwnDefense()) ? 0 : 1;
	}

	public bool TotalStarsMatter() {
		return !inWarp && !InMultiplayer();
	}

	/// <summary>
	/// A farm ticket wins the map at its stars without playing it.
	/// </summary>
	public void FarmMap() {
		TurnOff();
		record = new PlayRecord();
		record.Init(activeWorld, activeMap, master.pdata, master.pdata.activeItems.hack);
		record.farmed = true;
		record.won = true;
		record.stars = activeMap.stars;
		record.endReason = PlayRecord.RESULT_FARMED;
		master.pdata.UpdatePlayCounters(PlayRecord.RESULT_FARMED);
		LootWindow.instance.Activate();
	}

	void RunTurn() {
		turn++;
		RecountBots();
		UpdateGrids();
		scrapInflationMultiplier = Mathf.Pow(Config.Map.playerScrapInflationPerSecond, turn / TURNS_PER_SECOND_FLOAT);
		if (turn % PUtils.RoundToInt(Config.Map.corpseDecayInSeconds * TURNS_PER_SECOND) == 0) {
			// Permanent scrap comes back once the corpse there has been taken or has decayed.
			for (int i = 0; i < permanentScraps.Length; i++) {
				TryToAddCorpseTo(permanentScraps[i]);
			}
		}
		for (int i = 0; i < clouds.Length; i++) {
			clouds[i].RunTurn(turn);
		}
		for (int i = 0; i < buildings.Length; i++) {
			buildings[i].RunTurn(turn);
		}
		for (int i = 0; i < enemyHeroDeploys.Length; i++) {
			enemyHeroDeploys[i].RunTurn(turn);
		}
		// Bots spawned during the turn join the pool and are stepped too; they wait out their
		// spawn freeze.
		for (int i = 0; i < nanoBots.Length; i++) {
			NanoBot nb = nanoBots[i];
			if (nb.type != Entity.none) {
				nb.RunStep(turn, true);
			}
		}
		MatchReplay.instance.TurnEnds(turn);
		CheckForEnd();
	}

	/// <summary>
	/// A destroyed home loses, and so does the end of the time limit. The win comes when no enemy
	/// spawn point stands and no bonus building is left to take. The last chance is offered once,
	/// when the home is nearly gone.
	/// </summary>
	void CheckForEnd() {
		if (state != State.running) {
			return;
		}
		int limit = TimeLimitSeconds();
		bool homeLost = player.home != null && player.home.IsDestroyed();
		if (homeLost || (limit > 0 && turn >= limit * TURNS_PER_SECOND)) {
			EndAttack(false, false);
		} else if (EnemySpawnsLeft() == 0 && BonusBuildingLeft() == null) {
			EndAttack(true, false);
		} else if (!lastChanceOffered && player.home != null && player.home.DamageValue() < LAST_CHANCE_HEALTH
				&& !master.pdata.InTutorial() && !TestingOwnDefense()) {
			lastChanceOffered = true;
			SetPaused(true);
			master.popups.Show(PopupId.lastChance);
		}
	}

	/// <summary>
	/// Ends the battle: fills the record, tells the arena and warp about it and shows what
	/// follows: the results after a win, the lose window after a loss, the map selection after an
	/// abort.
	/// </summary>
	public void EndAttack(bool victory, bool aborted) {
		if (state != State.running && state != State.aboutToStart) {
			return;
		}
		state = State.ended;
		paused = false;
		if (targeting != Targeting.none) {
			EndBoostTargeting();
		}
		Time.timeScale = 1f;
		gameEndedToVictory = victory;
		retryNumber = victory ? 0 : (activeMap.no == lastPlayedMapNo ? retryNumber + 1 : 1);
		lastPlayedMapNo = activeMap.no;

		record.won = victory;
		record.stars = victory ? StarsEarned() : 0;
		if (victory) {
			record.endReason = aborted ? PlayRecord.RESULT_CHEATED : PlayRecord.RESULT_WON;
		} else {
			record.endReason = aborted ? PlayRecord.RESULT_ABORT : PlayRecord.RESULT_FAIL;
		}
		record.tenthsOfSecondsPlayed = turn * 10 / TURNS_PER_SECOND;
		record.homeDamageTaken = PUtils.RoundToInt(playerHomeDamageTaken);
		record.homeHealthLeft = player.home != null ? PUtils.RoundToInt(Mathf.Max(0f, player.home.hpLeft)) : 0;
		master.pdata.UpdatePlayCounters(record.endReason);
		if (NanoMeta.debugLogging) {
			Debug.Log("Attack over on turn " + turn + ": " + record.endReason + ", stars " + record.stars);
		}

		MatchReplay.instance.MatchEnded(turn);
		master.hud.EndAttack();
		if (inWarp) {
			UpdateWarpHeroes(victory);
		}
		bool arenaAttack = UsePvpEnergy();
		if (arenaAttack) {
			master.pvp.MatchOver(record.stars, turn, player.hackNo);
		}

		if (victory) {
			if (activeMap.IsTraining() && activeMap.IsLast()) {
				master.trainerOverlay.Activate(TrainerOverlay.Id.post_training, true);
			}
			Invoke("ShowResults", Config.Map.delayAfterVictory);
		} else if (!aborted) {
			master.popups.Show(PopupId.lost);
		} else if (arenaAttack) {
			ShowResults();
		} else if (TestingOwnDefense()) {
			StartConfigure();
		} else {
			TurnOff();
			master.OpenNextMapSelection(true);
		}
	}

	void ShowResults() {
		LootWindow.instance.Activate();
	}

	int StarsEarned() {
		// Training maps give one star; others one for the win and one per bonus building taken.
		if (activeMap.IsTraining()) {
			return 1;
		}
		return 1 + Mathf.Min(bonusCaptured, Config.MetaBalance.maxBonusBuildings);
	}

	/// <summary>
	/// Damage that titans took in warp stays with them; a lost warp battle costs a life.
	/// </summary>
	void UpdateWarpHeroes(bool victory) {
		NanoBotModel[] used = master.pdata.activeItems.HeroesAsArray();
		for (int i = 0; i < used.Length; i++) {
			NanoBot hero = FindHero(used[i]);
			if (hero != null) {
				used[i].warpDamage = PUtils.RoundToInt((1f - Mathf.Clamp01(hero.hpLeft / hero.body)) * Config.MetaBalance.warpFullDamage);
			}
		}
		if (!victory) {
			master.pdata.warpLives = Mathf.Max(0, master.pdata.warpLives - 1);
		}
	}

	/// <summary>
	/// Leaves the battle without results (debug: the tutorial was skipped).
	/// </summary>
	public void DebugAbortAttack() {
		TurnOff();
		master.popups.Show(PopupId.mainMenu);
	}

	public void DebugCaptureNextBonusBuilding() {
		Building b = BonusBuildingLeft();
		if (b != null) {
			b.BlowUp(false);
		}
	}

	public void BonusBuildingCaptured(int bonusBuildingNo) {
		bonusCaptured++;
		if (NanoMeta.debugLogging) {
			Debug.Log("Bonus building " + bonusBuildingNo + " captured, " + bonusCaptured + " in all");
		}
		master.pdata.BonusBuildingDestroyed();
		master.hud.SetNumberOfStars(Mathf.Min(bonusCaptured, Config.MetaBalance.maxBonusBuildings));
	}

	/// <summary>
	/// The win is checked when the turn ends.
	/// </summary>
	public void EnemySpawnPointCaptured() {
		if (NanoMeta.debugLogging) {
			Debug.Log("Enemy spawn point captured, " + EnemySpawnsLeft() + " left");
		}
	}

	/// <summary>
	/// With every enemy spawn point down, the bonus buildings still there leave faster.
	/// </summary>
	public bool AccelerateBonusBuildings() {
		return EnemySpawnsLeft() == 0;
	}

	int EnemySpawnsLeft() {
		int count = 0;
		for (int i = 0; i < buildings.Length; i++) {
			if (buildings[i].IsEnemySpawn() && !buildings[i].IsDestroyed()) {
				count++;
			}
		}
		return count;
	}

	Building BonusBuildingLeft() {
		for (int i = 0; i < buildings.Length; i++) {
			if (buildings[i].NonHandledBonusBuilding()) {
				return buildings[i];
			}
		}
		return null;
	}

	public Pos EnemyBuildingPos() {
		for (int i = 0; i < buildings.Length; i++) {
			if (buildings[i].IsEnemySpawn() && !buildings[i].IsDestroyed()) {
				return buildings[i].pos;
			}
		}
		return Center();
	}

	public Pos BonusBuildingPos() {
		Building b = BonusBuildingLeft();
		return b != null ? b.pos : Center();
	}

	public Pos Center() {
		return new Pos(XSIZE / 2, YSIZE / 2);
	}

	// ------
	// Configure and replay
	// ------

	/// <summary>
	/// Edit mode for the player's own arena defense: no bots but the defending titans, whose
	/// deploy points the player moves together with the buildings.
	/// </summary>
	public void StartConfigure() {
		if (mapRoot == null) {
			LoadLevel(MapLoadType.configure);
			return;
		}
		TurnOff();
		state = State.configuring;
		dragging = false;
		ResetBoard();
		master.popups.Hide();
		master.hud.Show(true);
		master.hud.SetConfigureState(true);
		mapConfigure.StartConfiguring();
	}

	public bool IsConfiguring() {
		return state == State.configuring;
	}

	/// <summary>
	/// True while every building and titan of the defense stands where it may be stored.
	/// </summary>
	public bool CanStore() {
		if (!IsConfiguring()) {
			return false;
		}
		for (int i = 0; i < buildings.Length; i++) {
			if (buildings[i].CanBeMoved() && !mapConfigure.IsPosValid(buildings[i], buildings[i].pos)) {
				return false;
			}
		}
		for (int i = 0; i < enemyHeroDeploys.Length; i++) {
			if (enemyHeroDeploys[i].nanoBot != null && !mapConfigure.IsPosValid(enemyHeroDeploys[i], enemyHeroDeploys[i].pos)) {
				return false;
			}
		}
		return true;
	}

	public void FinishConfigure(bool save) {
		if (save) {
			activeDefense.StoreMap(enemyHeroDeploys, buildings);
			master.pvp.SaveModifiedDefense(true);
		} else {
			master.pvp.ResetDefenseEdits();
		}
		TurnOff();
		ResetActiveMap();
		master.popups.Show(PopupId.pvpArena);
	}

	/// <summary>
	/// Plays against the layout being edited; the planning window leads back to editing.
	/// </summary>
	public void TestConfigure() {
		activeDefense.StoreMap(enemyHeroDeploys, buildings);
		activeDefense.testedAtAll = true;
		activeDefense.testedAfterMods = true;
		TurnOff();
		PlanningWindow.PrepareForReturn(PopupId.configureDefense);
		PrepareLevel();
	}

	void StartReplay() {
		state = State.replay;
		ResetBoard();
		// The replay shows the recorded frames, not live bots.
		ReleaseAllBots();
		master.popups.Hide();
		master.hud.Show(true);
		master.hud.PrepareForReplay(MatchReplay.instance.attackerHack);
		MatchReplay.instance.PrepareReplayPlayback();
	}

	public void EndReplayMode() {
		TurnOff();
		master.popups.Show(PopupId.defenseHistory);
	}

	// ------
	// Setting the board up
	// ------

	/// <summary>
	/// Clears the board and sets every field object up again from the scene (or from the defense
	/// in the arena), turn 0 and the random source seeded by the map so a replay repeats. The state
	/// is set by the caller first: configuring places no bot clouds.
	/// </summary>
	void ResetBoard() {
		bool configuring = IsConfiguring();
		CancelInvoke();
		turn = 0;
		turnClock = 0f;
		paused = false;
		rnd = new System.Random(activeMap.no);
		ReleaseAllBots();
		for (int i = breakables.Count - 1; i >= mapBreakables; i--) {
			Object.Destroy(breakables[i].gameObject);
		}
		breakables.RemoveRange(mapBreakables, breakables.Count - mapBreakables);
		for (int x = 0; x < XSIZE; x++) {
			for (int y = 0; y < YSIZE; y++) {
				occupiers[x, y] = Occupier.none;
			}
		}
		refGrid.Clear();
		scrapInflationMultiplier = 1f;
		playerHomeDamageTaken = 0f;
		bonusCaptured = 0;
		nukeTurn = -1;
		lastChanceOffered = false;
		beaconHero = null;
		heroCooldownFrom = 0;
		heroCooldownUntil = Config.Map.minDelayToFirstHero;
		NanoBotModel.InitAllForGame();

		player.InitForGame();
		enemy.InitForGame();
		player.SetHackInUse(master.pdata.activeItems.hack);
		if (activeDefense != null) {
			enemy.SetHackInUse(activeDefense.hackNo);
		}
		bool fromDefense = activeDefense != null && activeDefense.initialized;
		if (fromDefense) {
			activeDefense.UpdateMap(buildings);
		} else {
			NanoBotModel.basicModel.SetEnemyLevel(Mathf.Max(1, mapRoot.enemyTechLevel));
		}

		for (int i = 0; i < walls.Length; i++) {
			walls[i].Init(i);
		}
		for (int i = 0; i < breakables.Count; i++) {
			breakables[i].Init(i);
		}
		InitBuildings();
		for (int i = 0; i < clouds.Length; i++) {
			clouds[i].Init();
		}
		InitHeroDeploys(configuring, fromDefense);
		if (!configuring) {
			for (int i = 0; i < permanentScraps.Length; i++) {
				TryToAddCorpseTo(permanentScraps[i]);
			}
		}

		if (player.home != null) {
			enemyGrid.UpdateRanges(turn, player.home.pos);
		} else {
			enemyGrid.Reset();
		}
		for (int i = 0; i < buildings.Length; i++) {
			if (buildings[i].rangeHere != null) {
				buildings[i].rangeHere.UpdateRanges(turn, buildings[i].pos);
			}
		}
		// The player's bots gather at home until a touch sends them on (the tutorial's movement
		// hint waits on the target still being home).
		currentPlayerTargetPos = player.home != null ? player.home.pos : Center();
		secondTargetPos = Pos.outOfField;
		nextTouchIsSecond = false;
		playerGrid.UpdateRanges(turn, currentPlayerTargetPos);
		secondGrid.Reset();

		ingameReusedContents.SetActive(true);
		mapRoot.Show(true);
		nanoBotField.gameObject.SetActive(true);
	}

	/// <summary>
	/// Buildings without bot clouds go first, so a cloud keeps off them; a spawn point placed
	/// over an earlier cloud takes the squares back from those bots.
	/// </summary>
	void InitBuildings() {
		player.home = null;
		enemy.home = null;
		int enemySpawns = 0;
		for (int i = 0; i < buildings.Length; i++) {
			Building b = buildings[i];
			if (b.IsPlayerHome()) {
				player.home = b;
				player.spawnBuildingCount++;
			} else if (b.IsSpawnPoint()) {
				if (enemy.home == null) {
					enemy.home = b;
				}
				enemySpawns++;
			}
		}
		enemy.spawnBuildingCount = enemySpawns;

		int extraForEnemy = 0;
		int extraForPlayer = 0;
		if (UsePvpEnergy()) {
			extraForEnemy = Config.Multiplayer.ExtraEnemyBots(master.pdata.pvpRank, enemySpawns);
			extraForPlayer = Config.Multiplayer.ExtraOwnBots(activeDefense.timesTriedToWin);
		}
		int bonusNo = 0;
		for (int pass = 0; pass < 2; pass++) {
			for (int i = 0; i < buildings.Length; i++) {
				Building b = buildings[i];
				if (b.IsSpawnPoint() != (pass == 1)) {
					continue;
				}
				if (b.IsBonusBuilding()) {
					// Only as many bonus buildings as there are bonus stars come to the map.
					b.SetBonusBuildingNo(bonusNo < Config.MetaBalance.maxBonusBuildings ? ++bonusNo : 0);
				}
				b.Init(i, extraForEnemy, extraForPlayer, mapRoot.enemyInitialBonusScrap, master.pdata.PlayerLevel());
			}
		}
	}

	void InitHeroDeploys(bool configuring, bool fromDefense) {
		for (int i = 0; i < enemyHeroDeploys.Length; i++) {
			EnemyHeroDeploy d = enemyHeroDeploys[i];
			EntitySnapShot es = null;
			if (fromDefense && i < activeDefense.heroSetups.Count) {
				es = activeDefense.EnemyHero(i);
				if (es.botModel == null) {
					continue;
				}
			}
			d.InitForGame(i, es, configuring);
			if (es == null) {
				d.model.SetEnemyLevel(NanoBotModel.basicModel.enemyLevel);
			}
			if (configuring) {
				d.Deployed(SpawnHero(NanoBotModel.Find(d.botModelType), d.pos, enemy.home, enemy));
			} else if (!d.dropOnDemand) {
				Pos dropTo = FinalPosToDropHero(d.pos, true);
				if (dropTo.IsValid()) {
					DropEnemyHero(d, dropTo);
				}
			}
		}
		if (configuring && activeDefense != null && !activeDefense.initialized) {
			// A new defense starts with the player's own titans.
			activeDefense.InitEnemyHeroDeploysForNewMap(enemyHeroDeploys, master.pdata.activeItems.HeroesAsArray());
		}
	}

	// ------
	// Grids and targets
	// ------

	void UpdateGrids() {
		int modified = refGrid.turnModified;
		if (!IsOut(currentPlayerTargetPos) && (!playerGrid.Valid() || playerGrid.origin != currentPlayerTargetPos)) {
			playerGrid.RequestUpdate(currentPlayerTargetPos);
		}
		playerGrid.UpdateIfNeeded(turn, modified);
		if (HasSecondTarget()) {
			if (!secondGrid.Valid() || secondGrid.origin != secondTargetPos) {
				secondGrid.RequestUpdate(secondTargetPos);
			}
			secondGrid.UpdateIfNeeded(turn, modified);
		}
		enemyGrid.UpdateIfNeeded(turn, modified);
		for (int i = 0; i < buildings.Length; i++) {
			if (buildings[i].rangeHere != null) {
				buildings[i].rangeHere.UpdateIfNeeded(turn, modified);
			}
		}
		for (int i = 0; i < heroes.Count; i++) {
			heroes[i].heroTargeting.huntGrid.UpdateIfNeeded(turn, modified);
			heroes[i].heroTargeting.aggroGrid.UpdateIfNeeded(turn, modified);
		}
		if (BeaconActive()) {
			beaconGrid.UpdateIfNeeded(turn, modified);
		}
	}

	Building NearestEnemySpawn(Pos from) {
		Building nearest = null;
		int nearestRange = 0;
		for (int i = 0; i < buildings.Length; i++) {
			Building b = buildings[i];
			if (!b.IsEnemySpawn() || b.IsDestroyed()) {
				continue;
			}
			int range = from.SquaredRangeTo(b.pos);
			if (nearest == null || range < nearestRange) {
				nearest = b;
				nearestRange = range;
			}
		}
		return nearest;
	}

	public Pos GetTarget(int group) {
		return (group == 2 && HasSecondTarget()) ? secondTargetPos : currentPlayerTargetPos;
	}

	public bool HasSecondTarget() {
		return twoPointNavigation && !IsOut(secondTargetPos);
	}

	/// <summary>
	/// Titans hunting a bot follow their hunt grid. Basic bots near an active beacon of the other
	/// side are drawn to it; the others head for their side's target.
	/// </summary>
	public RangeGrid GetTargetGrid(NanoBot nanoBot) {
		if (nanoBot.IsHero()) {
			HeroTargeting ht = nanoBot.heroTargeting;
			if (ht.huntGrid.Valid() && ht.HuntTargetStillValid(turn)) {
				return ht.huntGrid;
			}
			return nanoBot.isEnemy ? enemyGrid : playerGrid;
		}
		if (BeaconActive() && nanoBot.isEnemy == beaconLuresEnemy && nanoBot.pos.SquaredRangeTo(beaconPos) <= beaconReach) {
			return beaconGrid;
		}
		if (nanoBot.isEnemy) {
			return enemyGrid;
		}
		return (nanoBot.group == 2 && HasSecondTarget()) ? secondGrid : playerGrid;
	}

	/// <summary>
	/// Fills the eight squares around the bot: their ranges on both grids, what stands there and
	/// the bots and corpses counted. A titan's own footprint reads as empty.
	/// </summary>
	public void FillTargetMap(NanoBot nanoBot, RangeGrid usedRangeGrid, RangeGrid rangeHere, TargetMap tmap) {
		tmap.Clear(turn, rnd.Next(100));
		tmap.currentRange = usedRangeGrid.RangeIn(nanoBot.pos);
		tmap.currentRangeToHome = rangeHere != null ? rangeHere.RangeIn(nanoBot.pos) : RangeGrid.UNKNOWN;
		for (int i = 0; i < 8; i++) {
			Pos p = tmap.PosByIndex(nanoBot.pos, i);
			if (IsOut(p)) {
				tmap.targets[i] = TargetMap.Square.blocker;
				continue;
			}
			Occupier occ = occupiers[p.x, p.y];
			if (occ.IsBotOrCorpse() && occ.no == nanoBot.no) {
				occ = Occupier.none;
			}
			NanoBot bc = CorpseOrBot(occ);
			tmap.targets[i] = new TargetMap.Square(usedRangeGrid.RangeIn(p), rangeHere != null ? rangeHere.RangeIn(p) : RangeGrid.UNKNOWN, occ, bc);
			if (bc != null) {
				if (bc.type == Entity.corpse) {
					tmap.corpses++;
				} else if (bc.IsBot()) {
					if (bc.isEnemy == nanoBot.isEnemy) {
						tmap.ownBots++;
					} else {
						tmap.opponentBots++;
					}
				}
			}
		}
	}

	public void InitBeacon(NanoBot hero, Pos pos, float radius, int turns, bool heroIsEnemy) {
		if (IsOut(pos)) {
			return;
		}
		beaconHero = hero;
		beaconPos = pos;
		beaconUntil = turn + turns;
		beaconLuresEnemy = !heroIsEnemy;
		beaconReach = NanoBoost.beaconBaseAttraction + radius * radius;
		beaconGrid.UpdateRanges(turn, pos);
	}

	bool BeaconActive() {
		// The beacon goes out with its time or its titan.
		return beaconHero != null && turn < beaconUntil && beaconHero.IsBot();
	}

	public bool LuredByBeacon(RangeGrid usedRangeGrid) {
		return BeaconActive() && usedRangeGrid == beaconGrid;
	}

	// ------
	// The board
	// ------

	public NanoController Controller(bool isEnemy) {
		return isEnemy ? enemy : player;
	}

	public bool IsOut(Pos pos) {
		return pos.x < 0 || pos.y < 0 || pos.x >= XSIZE || pos.y >= YSIZE;
	}

	public bool IsFree(Pos pos) {
		return !IsOut(pos) && occupiers[pos.x, pos.y].type == Entity.none;
	}

	/// <summary>
	/// Off the field counts as a blocker.
	/// </summary>
	public Occupier OccupierIn(Pos pos) {
		if (IsOut(pos)) {
			return Occupier.blocker;
		}
		return occupiers[pos.x, pos.y];
	}

	public FieldEntity EntityIn(Pos pos) {
		if (IsOut(pos)) {
			return null;
		}
		Occupier occ = occupiers[pos.x, pos.y];
		if (occ.IsBotOrCorpse()) {
			return nanoBots[occ.no];
		}
		if (occ.IsBuilding()) {
			return buildings[occ.no];
		}
		if (occ.type == Entity.breakable) {
			return breakables[occ.no];
		}
		if (occ.type == Entity.blocker && occ.no < walls.Length) {
			return walls[occ.no];
		}
		return null;
	}

	/// <summary>
	/// What a touch at pos picks up in configure mode: a movable entity on the square or next to
	/// it, a titan standing for its deploy point.
	/// </summary>
	public FieldEntity SnapToEntity(Pos pos) {
		FieldEntity found = null;
		for (int i = -1; i < 8; i++) {
			Pos p = i < 0 ? pos : Neighbour(pos, i);
			FieldEntity e = EntityIn(p);
			if (e is NanoBot) {
				e = DeployOf((NanoBot)e);
			}
			if (e != null && e.CanBeMoved()) {
				return e;
			}
			if (found == null) {
				found = e;
			}
		}
		return found;
	}

	static Pos Neighbour(Pos origin, int i) {
		return origin + Pos.ShiftByRange((GridDir)i, 1);
	}

	EnemyHeroDeploy DeployOf(NanoBot nanoBot) {
		for (int i = 0; i < enemyHeroDeploys.Length; i++) {
			if (enemyHeroDeploys[i].nanoBot == nanoBot) {
				return enemyHeroDeploys[i];
			}
		}
		return null;
	}

	public NanoBot BotIn(Pos pos) {
		Occupier occ = OccupierIn(pos);
		if (occ.type == Entity.playerBot || occ.type == Entity.enemyBot) {
			return nanoBots[occ.no];
		}
		return null;
	}

	public NanoBot CorpseOrBotIn(Pos p) {
		return CorpseOrBot(OccupierIn(p));
	}

	public NanoBot CorpseOrBot(Occupier occ) {
		return occ.IsBotOrCorpse() ? nanoBots[occ.no] : null;
	}

	public Breakable BreakableIn(Pos pos) {
		Occupier occ = OccupierIn(pos);
		return occ.type == Entity.breakable ? breakables[occ.no] : null;
	}

	public int CorpsesOnBoard() {
		int count = 0;
		for (int i = 0; i < nanoBots.Length; i++) {
			if (nanoBots[i].type == Entity.corpse) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Marks the building's footprint, or takes it off the board when it is destroyed, lifted in
	/// configure mode or leaving. Bots left under a footprint just placed are taken away.
	/// </summary>
	public void MarkBuildingOccupy(Building building, bool remove = false, bool leaving = false) {
		int x0 = building.pos.x - building.xExtra;
		int y0 = building.pos.y - building.yExtra;
		int xs = building.XSize();
		int ys = building.YSize();
		Occupier owner = new Occupier(building.type, building.no);
		for (int x = x0; x < x0 + xs; x++) {
			for (int y = y0; y < y0 + ys; y++) {
				Pos p = new Pos(x, y);
				if (IsOut(p)) {
					continue;
				}
				Occupier occ = occupiers[x, y];
				if (remove || leaving) {
					if (occ.IsBuilding() && occ.no == building.no) {
						occupiers[x, y] = Occupier.none;
					}
				} else {
					if (occ.IsBotOrCorpse()) {
						ReleaseBot(nanoBots[occ.no]);
					}
					occupiers[x, y] = owner;
				}
			}
		}
		refGrid.ReserveBox(turn + 1, x0, y0, xs, ys, (remove || leaving) ? RefGrid.FREE : RefGrid.BUILDING);
	}

	public void MarkBreakableOccupy(Breakable breakable, bool remove) {
		if (IsOut(breakable.pos)) {
			return;
		}
		if (remove) {
			Occupier occ = occupiers[breakable.pos.x, breakable.pos.y];
			if (occ.type == Entity.breakable && occ.no == breakable.no) {
				occupiers[breakable.pos.x, breakable.pos.y] = Occupier.none;
			}
			refGrid.SetBlocked(turn + 1, breakable.pos, RefGrid.FREE);
		} else {
			occupiers[breakable.pos.x, breakable.pos.y] = new Occupier(Entity.breakable, breakable.no);
			refGrid.SetBlocked(turn + 1, breakable.pos, RefGrid.FRAGILE);
		}
	}

	/// <summary>
	/// A broken scenery piece stays as rubble; a dropped block disappears.
	/// </summary>
	public void RemoveBreakable(Breakable breakable) {
		MarkBreakableOccupy(breakable, true);
		if (breakable.no < mapBreakables) {
			breakable.Clear();
		} else {
			breakable.MarkAsUnused();
		}
	}

	public void MarkWallOccupy(WallPiece wall, Pos[] positions) {
		for (int i = 0; i < positions.Length; i++) {
			Pos p = positions[i];
			if (!IsOut(p)) {
				occupiers[p.x, p.y] = new Occupier(Entity.blocker, wall.no);
				refGrid.SetBlocked(turn + 1, p, RefGrid.UNBREAKABLE);
			}
		}
	}

	/// <summary>
	/// Writes the bot where it stands now: a titan on its 3x3 footprint (asHero for a titan not
	/// yet one, in configure mode), any other bot or corpse on its square. wasHero clears the
	/// footprint of a titan that just died.
	/// </summary>
	public void UpdateOccupy(NanoBot nanoBot, bool wasHero, bool asHero = false) {
		if (wasHero) {
			ClearFootprint(nanoBot.pos, nanoBot.no);
		}
		if (nanoBot.type == Entity.none) {
			ClearSquare(nanoBot.pos, nanoBot.no);
			return;
		}
		Occupier occ = new Occupier(nanoBot.type, nanoBot.no);
		if (asHero || nanoBot.IsHero()) {
			SetFootprint(nanoBot.pos, occ);
		} else if (!IsOut(nanoBot.pos)) {
			occupiers[nanoBot.pos.x, nanoBot.pos.y] = occ;
		}
	}

	/// <summary>
	/// Notifies the other side's titans, which may pick the bot as their hunt target.
	/// </summary>
	public void BotMovedTo(NanoBot nanoBot) {
		for (int i = 0; i < heroes.Count; i++) {
			NanoBot hero = heroes[i];
			if (hero.isEnemy != nanoBot.isEnemy && hero.IsHero()) {
				hero.heroTargeting.OpponentBotMovedTo(nanoBot.pos, turn);
			}
		}
	}

	/// <summary>
	/// Moves the bot's mark from origin to pos. A bot stepping onto a corpse or a frozen bot
	/// pushes it one square on, or back into the square it left. A titan crushes the bots,
	/// corpses and breakables under its new footprint (own bots step aside where they can); true
	/// if it crushed any.
	/// </summary>
	public bool MoveNonStructure(NanoBot nanoBot, Pos origin, Pos pos, bool isHero) {
		if (isHero) {
			ClearFootprint(origin, nanoBot.no);
			bool crushed = CrushUnder(pos, nanoBot);
			SetFootprint(pos, new Occupier(nanoBot.type, nanoBot.no));
			return crushed;
		}
		ClearSquare(origin, nanoBot.no);
		if (IsOut(pos)) {
			return false;
		}
		Occupier occ = occupiers[pos.x, pos.y];
		if (occ.IsBotOrCorpse() && occ.no != nanoBot.no && !nanoBots[occ.no].IsHero()) {
			NanoBot pushed = nanoBots[occ.no];
			Pos beyond = pos + (pos - origin);
			Pos to = IsFree(beyond) ? beyond : origin;
			pushed.SetTo(to);
			if (!IsOut(to)) {
				occupiers[to.x, to.y] = occ;
			}
		}
		occupiers[pos.x, pos.y] = new Occupier(nanoBot.type, nanoBot.no);
		return false;
	}

	bool CrushUnder(Pos center, NanoBot hero) {
		bool crushed = false;
		for (int dy = -1; dy <= 1; dy++) {
			for (int dx = -1; dx <= 1; dx++) {
				Pos p = new Pos(center.x + dx, center.y + dy);
				Occupier occ = OccupierIn(p);
				if (occ.type == Entity.breakable) {
					breakables[occ.no].BreakDown();
					crushed = true;
					continue;
				}
				if (!occ.IsBotOrCorpse() || occ.no == hero.no) {
					continue;
				}
				NanoBot victim = nanoBots[occ.no];
				if (victim.IsHero()) {
					continue;
				}
				if (victim.IsBot() && victim.isEnemy == hero.isEnemy) {
					Pos aside = FreeSquareOutside(center, p);
					if (aside.IsValid()) {
						occupiers[p.x, p.y] = Occupier.none;
						victim.SetTo(aside);
						occupiers[aside.x, aside.y] = occ;
						continue;
					}
				}
				if (victim.IsBot()) {
					Achievement.BotCrushed(victim.isEnemy);
				}
				victim.Remove();
				crushed = true;
			}
		}
		return crushed;
	}

	Pos FreeSquareOutside(Pos center, Pos from) {
		for (int i = 0; i < 8; i++) {
			Pos p = Neighbour(from, i);
			if (p.LongerRange(center) > 1 && IsFree(p)) {
				return p;
			}
		}
		return Pos.outOfField;
	}

	/// <summary>
	/// Takes the bot off the board; unless only lifted for a while (tumbling, dragged in configure
	/// mode), its pool slot is free again.
	/// </summary>
	public void Remove(NanoBot nanoBot, bool temporary, bool isHero) {
		if (isHero) {
			ClearFootprint(nanoBot.pos, nanoBot.no);
		} else {
			ClearSquare(nanoBot.pos, nanoBot.no);
		}
		if (!temporary) {
			heroes.Remove(nanoBot);
			if (isHero) {
				nanoBot.visual.AfterMatch();
			}
			nanoBot.Clear();
		}
	}

	// Takes a bot or corpse away without counting it as killed.
	void ReleaseBot(NanoBot nanoBot) {
		if (nanoBot.IsHero()) {
			ClearFootprint(nanoBot.pos, nanoBot.no);
		} else {
			ClearSquare(nanoBot.pos, nanoBot.no);
		}
		heroes.Remove(nanoBot);
		nanoBot.Clear();
	}

	void ReleaseAllBots() {
		for (int i = 0; i < nanoBots.Length; i++) {
			NanoBot nb = nanoBots[i];
			if (nb.heroTargeting != null) {
				nb.visual.AfterMatch();
			}
			if (nb.type != Entity.none || nb.gameObject.activeSelf) {
				nb.Clear();
			}
			counted[i] = false;
		}
		heroes.Clear();
	}

	void ClearSquare(Pos pos, int no) {
		if (IsOut(pos)) {
			return;
		}
		Occupier occ = occupiers[pos.x, pos.y];
		if (occ.IsBotOrCorpse() && occ.no == no) {
			occupiers[pos.x, pos.y] = Occupier.none;
		}
	}

	void ClearFootprint(Pos center, int no) {
		for (int dy = -1; dy <= 1; dy++) {
			for (int dx = -1; dx <= 1; dx++) {
				ClearSquare(new Pos(center.x + dx, center.y + dy), no);
			}
		}
	}

	void SetFootprint(Pos center, Occupier occ) {
		for (int dy = -1; dy <= 1; dy++) {
			for (int dx = -1; dx <= 1; dx++) {
				Pos p = new Pos(center.x + dx, center.y + dy);
				if (!IsOut(p)) {
					occupiers[p.x, p.y] = occ;
				}
			}
		}
	}

	// ------
	// Bots
	// ------

	/// <summary>
	/// A free pool slot, one that has held a bot if usedBefore and there is one; the pool grows
	/// from nanoBotPrefab when all are in use.
	/// </summary>
	int FreeBotIndex(bool usedBefore = false) {
		int fresh = -1;
		for (int i = 0; i < nanoBots.Length; i++) {
			if (nanoBots[i].type == Entity.none) {
				if (!usedBefore || nanoBots[i].controller != null) {
					return i;
				}
				if (fresh < 0) {
					fresh = i;
				}
			}
		}
		if (fresh >= 0) {
			return fresh;
		}
		int first = nanoBots.Length;
		NanoBot[] grown = new NanoBot[first + POOL_STEP];
		bool[] grownCounted = new bool[first + POOL_STEP];
		System.Array.Copy(nanoBots, grown, first);
		System.Array.Copy(counted, grownCounted, first);
		for (int i = first; i < grown.Length; i++) {
			GameObject go = Object.Instantiate(nanoBotPrefab, nanoBotField);
			go.SetActive(false);
			grown[i] = go.GetComponent<NanoBot>();
		}
		nanoBots = grown;
		counted = grownCounted;
		return first;
	}

	/// <summary>
	/// botCount holds the bots and corpses each side has on the field, botsInGroup2 those of them
	/// in group 2; counted again at every turn.
	/// </summary>
	void RecountBots() {
		player.botCount = 0;
		player.botsInGroup2 = 0;
		enemy.botCount = 0;
		enemy.botsInGroup2 = 0;
		for (int i = 0; i < nanoBots.Length; i++) {
			NanoBot nb = nanoBots[i];
			if (!counted[i]) {
				continue;
			}
			if (nb.type == Entity.none) {
				counted[i] = false;
				continue;
			}
			nb.controller.botCount++;
			if (nb.group == 2) {
				nb.controller.botsInGroup2++;
			}
		}
		for (int i = heroes.Count - 1; i >= 0; i--) {
			if (!heroes[i].IsHero()) {
				heroes.RemoveAt(i);
			}
		}
	}

	public int MaxBotsSpawn(NanoController controller, int max) {
		return Mathf.Max(0, Mathf.Min(max, MAX_BOTS_PER_SIDE - controller.botCount));
	}

	/// <summary>
	/// A new bot of the building's side on an empty square; the player's bots stay hidden during
	/// planning, until the home has landed.
	/// </summary>
	public bool SpawnToEmpty(Pos spawnTo, Building building, NanoBotModel model, int botLevel) {
		if (!IsFree(spawnTo) || MaxBotsSpawn(building.controller, 1) < 1) {
			return false;
		}
		int idx = FreeBotIndex();
		NanoBot nb = nanoBots[idx];
		nb.Init(building.SpawnEntity(), idx, spawnTo, model, building, building.controller);
		counted[idx] = true;
		UpdateOccupy(nb, false);
		if (state == State.planning && !nb.isEnemy) {
			nb.SetActive(false);
		}
		return true;
	}

	/// <summary>
	/// The corpse on the square is used up by the new bot.
	/// </summary>
	public void SpawnToCorpse(Occupier occ, Pos spawnTo, Building building, NanoBotModel model, int botLevel) {
		NanoBot corpse = CorpseOrBot(occ);
		if (corpse != null) {
			ReleaseBot(corpse);
		}
		SpawnToEmpty(spawnTo, building, model, botLevel);
	}

	public bool SpawnToBreakable(Occupier occ, Pos spawnTo, Building building, NanoBotModel model, int botLevel) {
		breakables[occ.no].BreakDown();
		return SpawnToEmpty(spawnTo, building, model, botLevel);
	}

	public bool TryToAddCorpseTo(Pos pos) {
		if (!IsFree(pos)) {
			return false;
		}
		// A thrown corpse steps like a bot and reads the home of the bot that was there before.
		int idx = FreeBotIndex(true);
		counted[idx] = false;
		nanoBots[idx].InitAsCorpse(idx, pos);
		return true;
	}

	public void ActivatePlayerBots() {
		for (int i = 0; i < nanoBots.Length; i++) {
			if (nanoBots[i].IsBot() && !nanoBots[i].isEnemy) {
				nanoBots[i].SetActive(true);
			}
		}
	}

	// ------
	// Titans
	// ------

	NanoBot SpawnHero(NanoBotModel model, Pos pos, Building home, NanoController controller) {
		int idx = FreeBotIndex();
		NanoBot hero = nanoBots[idx];
		hero.Init(controller.isEnemy ? Entity.enemyBot : Entity.playerBot, idx, pos, model, home, controller);
		counted[idx] = true;
		CrushUnder(pos, hero);
		hero.heroTargeting = new HeroTargeting(this);
		hero.heroTargeting.Assign(hero, turn);
		heroes.Add(hero);
		UpdateOccupy(hero, false);
		return hero;
	}

	public void DropEnemyHero(EnemyHeroDeploy deploy, Pos finalPos) {
		Building home = NearestEnemySpawn(finalPos);
		NanoBot hero = SpawnHero(deploy.model, finalPos, home != null ? home : enemy.home, enemy);
		deploy.Deployed(hero);
		deploy.model.turnEnemyDropped = Mathf.Max(1, turn);
		if (turn > 0) {
			MatchReplay.instance.AddHeroToRecording(hero);
		}
	}

	void DropPlayerHero(NanoBotModel model, Pos pos) {
		NanoBot hero = SpawnHero(model, pos, player.home, player);
		model.wavesSpawned++;
		model.turnDropped = Mathf.Max(1, turn);
		heroCooldownFrom = turn;
		heroCooldownUntil = turn + Config.Map.minDelayToSecondHero;
		MatchReplay.instance.AddHeroToRecording(hero);
		master.hud.SpawningAHero(hero);
	}

	/// <summary>
	/// The nearest square to pos where a titan fits: its 3x3 on the field, clear of walls,
	/// buildings and breakables and away from other titans. An enemy titan does not land next to
	/// the player's home. Pos.outOfField if there is none near.
	/// </summary>
	public Pos FinalPosToDropHero(Pos pos, bool isEnemy) {
		for (int r = 0; r <= 6; r++) {
			for (int dy = -r; dy <= r; dy++) {
				for (int dx = -r; dx <= r; dx++) {
					if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)) != r) {
						continue;
					}
					Pos p = new Pos(pos.x + dx, pos.y + dy);
					if (HeroFits(p) && !(isEnemy && player.home != null && p.LongerRange(player.home.pos) <= player.home.xExtra + 2)) {
						return p;
					}
				}
			}
		}
		return Pos.outOfField;
	}

	bool HeroFits(Pos center) {
		if (center.x < 1 || center.y < 1 || center.x > XSIZE - 2 || center.y > YSIZE - 2) {
			return false;
		}
		if (refGrid.AnyBlocked(center, 1, 1) || OtherHeroCloseTo(null, center)) {
			return false;
		}
		for (int dy = -1; dy <= 1; dy++) {
			for (int dx = -1; dx <= 1; dx++) {
				Occupier occ = occupiers[center.x + dx, center.y + dy];
				if (occ.type != Entity.none && !occ.IsBotOrCorpse()) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Titans keep their footprints apart.
	/// </summary>
	public bool OtherHeroCloseTo(NanoBot nanoBot, Pos pos) {
		return FirstHero(hero => hero != nanoBot && hero.pos.LongerRange(pos) < 3) != null;
	}

	public bool PlayerHeroWithin(Pos pos, int squaredRange) {
		return FirstHero(hero => !hero.isEnemy && pos.SquaredRangeTo(hero.pos) <= squaredRange) != null;
	}

	/// <summary>
	/// The player's titan of that model on the field, or null.
	/// </summary>
	public NanoBot FindHero(NanoBotModel model) {
		return FirstHero(hero => !hero.isEnemy && hero.model == model);
	}

	// The first titan on the field that matches, or null.
	NanoBot FirstHero(System.Predicate<NanoBot> match) {
		for (int i = 0; i < heroes.Count; i++) {
			if (heroes[i].IsHero() && match(heroes[i])) {
				return heroes[i];
			}
		}
		return null;
	}

	public void HeroKilled(NanoBot hero) {
		heroes.Remove(hero);
		int droppedAt = hero.isEnemy ? hero.model.turnEnemyDropped : hero.model.turnDropped;
		Achievement.HeroKilled(hero.isEnemy, turn - droppedAt);
		if (!hero.isEnemy) {
			if (inWarp) {
				hero.model.warpDamage = Config.MetaBalance.warpFullDamage;
			}
			master.hud.KillingAHero(hero);
		}
	}

	/// <summary>
	/// Seconds until the player may drop a titan: the first after a while from the start, the
	/// next a while after the one before.
	/// </summary>
	public float SpawnHeroCooldownSeconds() {
		return Mathf.Max(0f, (heroCooldownUntil - turn) / TURNS_PER_SECOND_FLOAT);
	}

	public float SpawnHeroCooldownPercent() {
		int span = heroCooldownUntil - heroCooldownFrom;
		if (span <= 0) {
			return 0f;
		}
		return Mathf.Clamp01((heroCooldownUntil - turn) / (float)span);
	}

	/// <summary>
	/// The tutorial gives a titan in the middle of a battle; its drop cooldown starts now.
	/// </summary>
	public void LateHeroCooldownInit() {
		heroCooldownFrom = turn;
		heroCooldownUntil = turn + Config.Map.minDelayToFirstHero;
	}

	/// <summary>
	/// A titan button pressed in battle: a titan not on the field yet is dropped, one on the field
	/// with its special ready attacks. The next touch on the field gives the square; time runs
	/// slow meanwhile.
	/// </summary>
	public void StartEffectTargeting(NanoBotModel item) {
		if (!Running()) {
			return;
		}
		NanoBot hero = FindHero(item);
		if (hero == null) {
			if (item.wavesSpawned > 0 || SpawnHeroCooldownSeconds() > 0f) {
				return;
			}
			targeting = Targeting.drop;
		} else {
			if (!hero.IsSpecialReady()) {
				return;
			}
			targeting = Targeting.attack;
		}
		targetingModel = item;
		ResumeSpeed();
		if (hero != null) {
			boostTargeting.InitTargetAt(hero);
		}
		master.hud.EnableBoostTargeting(item, hero != null);
	}

	void FinishTargeting(Pos pos) {
		Targeting aimed = targeting;
		NanoBotModel model = targetingModel;
		EndBoostTargeting();
		if (aimed == Targeting.drop) {
			Pos dropTo = FinalPosToDropHero(pos, false);
			if (dropTo.IsValid()) {
				DropPlayerHero(model, dropTo);
			}
		} else {
			NanoBot hero = FindHero(model);
			if (hero != null && hero.IsSpecialReady()) {
				boostTargeting.UpdateTargetAt(pos);
				boostTargeting.DoSpecialAttack();
			}
		}
	}

	public void EndBoostTargeting() {
		targeting = Targeting.none;
		targetingModel = null;
		ResumeSpeed();
		boostTargeting.EndTargeting();
		master.hud.DisableBoostTargeting();
	}

	/// <summary>
	/// An enemy titan's special attack aimed at pos; false if the titan has no visual to play it.
	/// </summary>
	public bool DoEnemyHeroSpecialAttack(NanoBot nanoBot, Pos pos) {
		if (nanoBot.visual.heroVisual == null) {
			return false;
		}
		boostTargeting.DoEnemySpecialAttack(nanoBot, pos);
		return true;
	}

	// ------
	// Area effects
	// ------

	// Bots and corpses with a square within radius of center, each once.
	List<NanoBot> BotsWithin(Pos center, float radius) {
		List<NanoBot> found = new List<NanoBot>();
		int r = Mathf.CeilToInt(radius);
		float squared = radius * radius;
		for (int dy = -r; dy <= r; dy++) {
			for (int dx = -r; dx <= r; dx++) {
				if (dx * dx + dy * dy > squared) {
					continue;
				}
				NanoBot nb = CorpseOrBotIn(new Pos(center.x + dx, center.y + dy));
				if (nb != null) {
					found.AddUnique(nb);
				}
			}
		}
		return found;
	}

	// Standing buildings with a footprint square within radius of center.
	List<Building> BuildingsWithin(Pos center, float radius) {
		List<Building> found = new List<Building>();
		for (int i = 0; i < buildings.Length; i++) {
			Building b = buildings[i];
			if (!b.IsActive()) {
				continue;
			}
			int x0 = b.pos.x - b.xExtra;
			int y0 = b.pos.y - b.yExtra;
			int dx = Mathf.Clamp(center.x, x0, x0 + b.XSize() - 1) - center.x;
			int dy = Mathf.Clamp(center.y, y0, y0 + b.YSize() - 1) - center.y;
			if (dx * dx + dy * dy <= radius * radius) {
				found.Add(b);
			}
		}
		return found;
	}

	void DamageBuilding(Building b, float damage) {
		float multiplier = Config.Map.damageMultiplierVsBuildings;
		if (b.IsPlayerHome()) {
			multiplier = Config.Map.damageMultiplierVsPlayerBase;
		} else if (b.IsTurret()) {
			multiplier = Config.Map.damageMultiplierVsTurrets;
		} else if (b.IsSpawnPoint() || b.IsBonusBuilding()) {
			multiplier = Config.Map.damageMultiplierVsBreakables;
		}
		if (multiplier > 0f) {
			b.TakeDamage(damage * multiplier);
		}
	}

	/// <summary>
	/// Damages and throws the other side's bots and every corpse within radius, and damages the
	/// other side's buildings and the breakables there.
	/// </summary>
	public void ExplodeAt(Pos center, float radius, int damage, bool heroIsEnemy) {
		ExplosionEffect ee = new ExplosionEffect(center, radius, damage, heroIsEnemy);
		List<NanoBot> hit = BotsWithin(center, radius);
		for (int i = 0; i < hit.Count; i++) {
			hit[i].HitByExplosion(ee, ee.DamageInPos(hit[i].pos, rnd));
		}
		List<Building> struck = BuildingsWithin(center, radius);
		for (int i = 0; i < struck.Count; i++) {
			if (struck[i].isEnemy != heroIsEnemy) {
				DamageBuilding(struck[i], damage);
			}
		}
		for (int i = 0; i < breakables.Count; i++) {
			Breakable br = breakables[i];
			if (br.hpLeft > 0f && BreakableIn(br.pos) == br && center.SquaredRangeTo(br.pos) <= radius * radius) {
				br.TakeDamage(damage * Config.Map.damageMultiplierVsBreakables);
			}
		}
	}

	/// <summary>
	/// Damage to the other side's bots on the square and around it, and to a building of theirs
	/// there.
	/// </summary>
	public void AreaDamageAt(Pos center, int damage, bool isByEnemy) {
		List<NanoBot> hit = BotsWithin(center, 1.5f);
		for (int i = 0; i < hit.Count; i++) {
			if (hit[i].IsBot() && hit[i].isEnemy != isByEnemy) {
				hit[i].TakeDamage(damage, true);
			}
		}
		List<Building> struck = BuildingsWithin(center, 0f);
		for (int i = 0; i < struck.Count; i++) {
			if (struck[i].isEnemy != isByEnemy) {
				DamageBuilding(struck[i], damage);
			}
		}
	}

	/// <summary>
	/// Freezes the other side's bots within radius for the given turns (EMP-immune ones excepted).
	/// </summary>
	public void Freeze(Pos center, float radius, int turns, bool heroIsEnemy) {
		List<NanoBot> hit = BotsWithin(center, radius);
		for (int i = 0; i < hit.Count; i++) {
			if (hit[i].isEnemy != heroIsEnemy && hit[i].CanBeFrozen()) {
				hit[i].FreezeUntil(turn + turns);
			}
		}
	}

	/// <summary>
	/// Enrages the titan's own side's bots within radius for the given turns.
	/// </summary>
	public void Rage(Pos center, float radius, int turns, bool heroIsEnemy) {
		List<NanoBot> hit = BotsWithin(center, radius);
		for (int i = 0; i < hit.Count; i++) {
			if (hit[i].IsBot() && hit[i].isEnemy == heroIsEnemy) {
				hit[i].SetToRage(turn + turns);
			}
		}
	}

	/// <summary>
	/// The other side's basic bots on the square and around it change sides, healed by value.
	/// </summary>
	public void ConvertAt(Pos center, int value, bool heroIsEnemy) {
		List<NanoBot> hit = BotsWithin(center, 1.5f);
		for (int i = 0; i < hit.Count; i++) {
			if (hit[i].IsBot() && !hit[i].IsHero() && hit[i].isEnemy != heroIsEnemy) {
				hit[i].SwapSide(value);
			}
		}
	}

	/// <summary>
	/// Up to count corpses within radius rise as basic bots of the titan's side.
	/// </summary>
	public void ReanimateAt(Pos center, float radius, int count, bool heroIsEnemy) {
		NanoController controller = Controller(heroIsEnemy);
		Building home = heroIsEnemy ? NearestEnemySpawn(center) : player.home;
		if (home == null || home.IsDestroyed()) {
			return;
		}
		List<NanoBot> found = BotsWithin(center, radius);
		int done = 0;
		for (int i = 0; i < found.Count && done < count; i++) {
			NanoBot nb = found[i];
			if (nb.type != Entity.corpse || MaxBotsSpawn(controller, 1) < 1) {
				continue;
			}
			nb.Init(heroIsEnemy ? Entity.enemyBot : Entity.playerBot, nb.no, nb.pos, NanoBotModel.basicModel, home, controller);
			counted[nb.no] = true;
			UpdateOccupy(nb, false);
			nb.visual.Reanimate();
			done++;
		}
	}

	/// <summary>
	/// count blocks fall around center: on an empty square a block is left (a copy of the map's
	/// breakable, on maps that have one), the other side's bots and buildings hit take damage.
	/// </summary>
	public void DropBlocksAt(Pos center, int count, bool heroIsEnemy) {
		int spread = 1 + Mathf.CeilToInt(Mathf.Sqrt(count));
		for (int k = 0; k < count; k++) {
			Pos p = new Pos(center.x + rnd.Next(-spread, spread + 1), center.y + rnd.Next(-spread, spread + 1));
			Occupier occ = OccupierIn(p);
			if (occ.type == Entity.none) {
				if (mapBreakables > 0) {
					Breakable block = Object.Instantiate(breakables[0], breakables[0].transform.parent);
					block.Init(breakables.Count, p);
					breakables.Add(block);
				}
			} else if (occ.IsBotOrCorpse()) {
				NanoBot nb = nanoBots[occ.no];
				if (nb.IsBot() && nb.isEnemy != heroIsEnemy) {
					nb.TakeDamage(Config.Map.dropBlockDamageToHero, true);
				}
			} else if (occ.IsBuilding()) {
				Building b = buildings[occ.no];
				if (b.isEnemy != heroIsEnemy && !b.IsDestroyed()) {
					b.TakeDamage(b.IsPlayerHome() ? Config.Map.dropBlockDamageToPlayerSpawn : Config.Map.dropBlockDamageToBuilding);
				}
			}
		}
	}

	/// <summary>
	/// Hits the other side's bots and the corpses on the slashed square and around it, throwing
	/// them sideways.
	/// </summary>
	public void SlashAttackAt(Pos heroPos, Pos center, int damage, SlashDir slashDirection, bool heroIsEnemy) {
		SlashEffect se = new SlashEffect(heroPos, center, damage, slashDirection);
		List<NanoBot> hit = BotsWithin(center, 1.5f);
		for (int i = 0; i < hit.Count; i++) {
			if (hit[i].type == Entity.corpse || (hit[i].IsBot() && hit[i].isEnemy != heroIsEnemy)) {
				hit[i].HitBySlash(se);
			}
		}
	}

	/// <summary>
	/// The last chance: every enemy basic bot dies, enemy titans lose half their health and
	/// freeze, the player's home is healed and its bot reserve refilled, and no enemy wave comes
	/// for a while.
	/// </summary>
	public void PanicNuke() {
		nukeTurn = turn;
		int freezeUntil = turn + PUtils.RoundToInt(Config.Map.nukeHeroFreezeInSeconds * TURNS_PER_SECOND);
		for (int i = 0; i < nanoBots.Length; i++) {
			NanoBot nb = nanoBots[i];
			if (!nb.IsBot() || !nb.isEnemy) {
				continue;
			}
			if (nb.IsHero()) {
				nb.TakeDamage(nb.hpLeft * Config.Map.nukeHeroHpMultiplier, true);
				if (nb.IsBot() && nb.CanBeFrozen()) {
					nb.FreezeUntil(freezeUntil);
				}
			} else {
				nb.TakeDamage(nb.hpLeft + 1f, true);
			}
		}
		if (player.home != null) {
			player.home.Heal(NanoBoost.panicNukeHeal);
		}
		for (int i = 0; i < buildings.Length; i++) {
			if (!buildings[i].isEnemy && buildings[i].IsSpawnPoint()) {
				buildings[i].ResetReserve();
			}
		}
		SetPaused(false);
	}

	public bool OnNukeAftermath() {
		return nukeTurn >= 0 && turn < nukeTurn + Config.Map.nukeSpawnWindow;
	}
}
