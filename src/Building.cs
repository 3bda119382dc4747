/*
 * Models one structure on the turn-based map: player home, enemy spawn points, turrets, bonus
 * buildings and the other MainType kinds. Init must run before RunTurn, because it builds the
 * archetype stats from buildingType and spawnSpeed, sets hit points, fetches the side's
 * controller, registers map occupancy and may spawn a starting bot cloud. Each RunTurn then drives
 * one of three paths. Bonus buildings run an arrival and expiry timer through mapState. Spawn
 * points turn scrap into waves of bots placed around their footprint. Turrets pick and shoot enemy
 * bots. TakeDamage either flips conquerable buildings to the other side or blows them up, and
 * SetMaterial shows the matching intact or destroyed asset.
 */
using UnityEngine;
using System;

public class Building : FieldEntity
{
	
	/// <summary>
	/// The numeric values are indexes into hpByMainType, so 4 to 6 are gaps filled with 0 there.
	/// Order also matters: IsSpawnPoint treats every value below bonusBuilding as a spawn point.
	/// </summary>
	public enum MainType
	{
		undefined = 0,
		playerHome = 1, weakEnemy = 2, toughEnemy = 3,
		bonusBuilding = 7, lightTurret = 8, corpseImprovement = 9, score = 10, oilStorage = 11
	}
	
	/// <summary>
	/// Index into secondsToSpawnBySpeed. The 33, 22, 16.5 and 11 second intervals are 1, 1.5, 2 and
	/// 3 times as fast as the slowest.
	/// </summary>
	public enum SpawnSpeed
	{
		default_slow = 0, half_faster = 1, double_speed = 2, triple_speed = 3
	}

	/// <summary>
	/// Stats for one building kind, fixed when constructed from its MainType and SpawnSpeed. Turret
	/// fields stay zero for non-turrets, so RunTurn's shotsPerSecond &gt; 0 check skips shooting
	/// for them.
	/// </summary>
	public class BuildingArcheTypeData
	{
		public MainType btype;
		public SpawnSpeed spawnSpeed;
		public int body;
		public float secondsToSpawn;
		//Turret
		public bool turret;
		public float shotsPerSecond;
		public int damagePerShot;
		public float range;
		public float squaredRangeLimit;

		public BuildingArcheTypeData (MainType btype, SpawnSpeed sspeed = SpawnSpeed.default_slow)
		{
			this.btype = btype;
			this.spawnSpeed = sspeed;
			this.body = hpByMainType [(int)btype];
			this.secondsToSpawn = secondsToSpawnBySpeed [(int)sspeed];
			this.turret = IsTurret (btype);
			if (this.turret) {
				this.shotsPerSecond = Config.Map.turretAttacksPerSecond;
				this.damagePerShot = Config.Map.turretDamagePerAttack;
				this.range = Config.Map.turretRange;
				// Padding the range by half a cell before squaring lets integer squared distances
				// just outside the range pass. For range 10 the limit is 110.25, so CheckToShoot's
				// >= test accepts squared distances up to 110.
				this.squaredRangeLimit = (this.range + 0.5f) * (this.range + 0.5f);
			} else {
				this.shotsPerSecond = 0f;
				this.damagePerShot = 0;
				this.range = 0f;
				this.squaredRangeLimit = 0f;
			}
		}

		/// <summary>
		/// One entry per MainType value, 12 in all, indexed by the enum's int value. Types with no
		/// config HP get literal or zero values.
		/// </summary>
		private static int[] hpByMainType = new int[] {
			0,
			Config.Map.playerSpawnBaseHP, 
			Config.Map.weakEnemySpawnBaseHP, Config.Map.toughEnemySpawnBaseHP,
			0, 0, 0,
			Config.Map.bonusBuildingBaseHP, Config.Map.turretHP,6000,8000,6000
			};
		
		private static float[] secondsToSpawnBySpeed = new float[] {33, 22f, 16.5f, 11f};

		/// <summary>
		/// SwitchSides adds this to the new owner's corpse production and subtracts it from the
		/// other side.
		/// </summary>
		public static readonly float corpseProductionImprovement = 0.25f;
		
		public static bool IsTurret (MainType btype)
		{
			return (btype == MainType.lightTurret);
		}
		
		public static bool IsSpawnPoint (MainType btype)
		{
			return (btype < MainType.bonusBuilding);
		}

	}

	/// <summary>
	/// One instance holds the intact look and another the destroyed look. Each field is a separate
	/// visual variant, some split by side.
	/// </summary>
	[Serializable]
	public class BuildingAssets
	{
		public GameObject player;
		public GameObject enemySpawn;
		public GameObject enemyBigSpawn;
		public GameObject smallTurret;
		public GameObject playerSmallTurret;
		public GameObject bonusBuilding;
		public GameObject enemyScrapImprovement;
		public GameObject playerScrapImprovement;
		public GameObject enemyScore;
		public GameObject playerScore;
		public GameObject oilStorage;

		/// <summary>
		/// Returns null for undefined or any unlisted type. SetAsActive then hides every asset in
		/// the set.
		/// </summary>
		public GameObject ByType(Building.MainType btype, bool isEnemy)
		{
			switch (btype)
			{
				case Building.MainType.playerHome:
					return player;
				case Building.MainType.bonusBuilding:
					return bonusBuilding;
				case Building.MainType.lightTurret:
					return isEnemy ? smallTurret : playerSmallTurret;
				case Building.MainType.corpseImprovement:
					return isEnemy ? enemyScrapImprovement : playerScrapImprovement;
				case Building.MainType.score:
					return isEnemy ? enemyScore : playerScore;
				case Building.MainType.oilStorage:
					return oilStorage;
				case Building.MainType.weakEnemy:
					return enemySpawn;
				case Building.MainType.toughEnemy:
					return enemyBigSpawn;
				default:
					return null;
			}
		}

		/// <summary>
		/// Shows only the asset equal to active and hides the rest. SetMaterial passes the same
		/// object to both the intact and destroyed sets, so at most one variant across both is
		/// visible.
		/// </summary>
		public void SetAsActive (GameObject active)
		{
			player.SetActive (active == player);
			enemySpawn.SetActive (active == enemySpawn);
			enemyBigSpawn.SetActive (active == enemyBigSpawn);
			smallTurret.SetActive (active == smallTurret);
			playerSmallTurret.SetActive (active == playerSmallTurret);
			enemyScrapImprovement.SetActive (active == enemyScrapImprovement);
			playerScrapImprovement.SetActive (active == playerScrapImprovement);
			enemyScore.SetActive (active == enemyScore);
			playerScore.SetActive (active == playerScore);
			bonusBuilding.SetActive (active == bonusBuilding);
			oilStorage.SetActive (active == oilStorage);
		}
	}
	
	[NonSerialized]
	public float explosionMaxDamage;
	
	public BuildingAssets intact;
	public BuildingAssets destroyed;
	public GameObject[] enemySpawnTechLevelIndicators;
	public Transform ingameIconPointer;
	public Transform homeDefenderCrusaderRangeIndicator;
	public Transform areaOfEffect;
	public Transform occupyArea;
	public SpriteRenderer occupySprite;
	public Transform arrivalEffect;

	public Animator attackWarning;
	public GameObject[] playerBaseWarnings;

	public float bonusBuildingArrivalTime;
	public Animator bonusBuildingAnimator;
	public Animator playerBaseAnimator;

	public GameObject friendlyTurretShooting;
	public GameObject enemyTurretShooting;

	public bool startsAsFriendly;
	
	private BuildingArcheTypeData adata;
	
	/// <summary>
	/// Lifecycle used by bonus buildings. RunTurn moves hidden to arriving, and arriving to normal
	/// once turnsToWait runs out. It moves normal to aboutToLeave near expiry. BlowUp with timeout
	/// sets departing, and RunTurn then sets gone.
	/// </summary>
	private enum MapState
	{
		normal = 0, hidden = 1, arriving, aboutToLeave, departing, gone
	}

	/// <summary>
	/// Passes of WorkAroundBuilding, run in this order by SpawnBots: free cells first, then corpse
	/// cells, then breakable cells.
	/// </summary>
	private enum SpawnPhase
	{
		empty = 0, corpse = 1, breakable = 2
	}
	
	private MapState mapState;
	/// <summary>
	/// Cells the footprint reaches past its centre on each side: (XSize - 1) / 2, so a width of 7
	/// gives 3.
	/// </summary>
	public int xExtra { get; protected set; }
	public int yExtra { get; protected set; }
	
	
	[UnityEngine.Space(30)]
	public MainType buildingType = MainType.undefined;
	
	public SpawnSpeed spawnSpeed;
	
	public int secondsToSpawn { get; protected set; }
	/// <summary>
	/// Accumulates every turn for spawn points. Reaching SpawnThreshold triggers a wave.
	/// </summary>
	public float scrap { get; protected set; }
	public float scrapPerTurn { get; protected set; }
	/// <summary>
	/// Bots that could not be placed. They are spawned on later turns, or spent as extra counter
	/// damage in DamageVsAttackers.
	/// </summary>
	public int botReserve { get; protected set; }
	
	public int dps{ get; protected set; }
	[Range (-1f, 200f)] public int initialBotCloudSize;
	
	/// <summary>
	/// Damage this building returns to attackers, set per type in Init and read by
	/// DamageVsAttackers.
	/// </summary>
	float counterDamage;
	/// <summary>
	/// Kept as a float so fractional turns-per-shot intervals keep their average rate across shots.
	/// </summary>
	float nextShotTurn;
	
	//Turret
	private NanoBot[] shootTarget;
	/// <summary>
	/// Parallel arrays indexed by BotPriority: slot 0 for normal bots, slot 1 for elites. Created
	/// lazily on the first CheckToShoot.
	/// </summary>
	private int[] targetHits;
	private int[] targetRange;
	
	//Map
	public int bonusBuildingNo { get; protected set; }
	public NanoController controller{get; protected set;}
	
	//other
	Pos originalPos;
	/// <summary>
	/// Counts waves and the initial cloud but not refills. ChanceForBiggerWave uses spawns -
	/// lastBiggerWave.
	/// </summary>
	int spawns;
	int lastBiggerWave;
	public bool spawningBiggerWave {get; protected set;}
	/// <summary>
	/// While positive, RunTurn counts it down and returns before any spawning, timing or shooting.
	/// </summary>
	int turnsToWait;
	int turnsToExpire;
	/// <summary>
	/// Hit freeze for bonus buildings. While it is positive, RunTurn drains it instead of
	/// turnsToExpire.
	/// </summary>
	int turnDelayInExpiration;
	int maxTurnsToExpire;
	
	// vizual effects
	bool damagedThisTurn;
	
	#region references
	public RangeGrid rangeHere { get; protected set; }

    public BuildingIcon icon { get; protected set; }
	
	#endregion references


	void OnDrawGizmos ()
	{
		Gizmos.color = AreaGizmoColor ();
	    Gizmos.DrawWireCube(transform.position + MapRoot.gizmoOffset, new Vector3(XSize(), YSize(), 0));

        if (IsSpawnPoint() && initialBotCloudSize>0)
        {
            Gizmos.color = Color.gray;
            // The division is integer before the square root, so a size of 10 gives sqrt(2) and a
            // size of 100 gives a side of 3 + 5 = 8.
            float cloudSide = 3f + Mathf.Sqrt(initialBotCloudSize / 4);
            Gizmos.DrawWireCube(transform.position + MapRoot.gizmoOffset, new Vector3(cloudSide, cloudSide, 0));
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(ingameIconPointer.position + MapRoot.gizmoOffset + new Vector3(0, 3, 0), new Vector3(6.5f, 1, 0));

        if (IsPlayerHome ()) {
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(transform.position + MapRoot.gizmoOffset, Config.Multiplayer.homeMinDirectSpace-2);
			Gizmos.color = Color.red;
	    	Gizmos.DrawWireCube(transform.position + MapRoot.gizmoOffset, new Vector3(11f, 11f, 0));
			Gizmos.color = Color.gray;
			Gizmos.DrawWireSphere(transform.position + MapRoot.gizmoOffset, Config.Multiplayer.homeMinDirectSpaceToSpawn);
		}
	}

	/// <summary>
	/// Home is blue and conquerable types are gray. Other buildings are coloured by spawn speed,
	/// from green for slowest to magenta for triple.
	/// </summary>
	Color AreaGizmoColor ()
	{
		if (IsPlayerHome ()) {
			return Color.blue;
		} else if (IsConquerable ()) {
			return Color.gray;
		} else if (spawnSpeed == SpawnSpeed.default_slow) {
			return Color.green;
		} else if (spawnSpeed == SpawnSpeed.half_faster) {
			return Color.yellow;
		} else if (spawnSpeed == SpawnSpeed.double_speed) {
			return Color.red;
		} else if (spawnSpeed == SpawnSpeed.triple_speed) {
			return Color.magenta;
		} else {
			return Color.clear;
		}
	}
	
	public MainType ActualType ()
	{
		return buildingType;
	}
	
	void Awake ()
	{
		// Captured before Init, which hands it to DoInit. UpdateOriginalPos can replace it before
		// a later Init.
		originalPos = MapRoot.ToPos (transform);
	}
	
	void OnEnable ()
	{
		ResetAnimations ();
	}

	/// <summary>
	/// Animator calls are made only while the warning object is active in the hierarchy.
	/// </summary>
	void ResetAnimations ()
	{
		if (attackWarning.gameObject.activeInHierarchy) {
			attackWarning.SetBool ("isActive", false);
			attackWarning.SetTrigger ("forceInactive");
		}
	}

	/// <summary>
	/// Clears any pending flyAway or startEngines trigger first, so a reused bonus building does
	/// not replay its departure after the reset.
	/// </summary>
	void ResetBonusBuildingAnimations ()
	{
		bonusBuildingAnimator.ResetTrigger ("flyAway");
		bonusBuildingAnimator.ResetTrigger ("startEngines");
		bonusBuildingAnimator.SetTrigger ("reset");
	}

	public void EnablePlayerBaseAnimation ()
	{
		playerBaseAnimator.SetTrigger("SpawnBase");
	}
	
	public void UpdateOriginalPos (Pos newPos)
	{
		originalPos = newPos;
	}
	
	public void SetBonusBuildingNo (int idx)
	{
		bonusBuildingNo = idx;
	}
	
	/// <summary>
	/// Bonus building numbers are 1-based, hence the - 1 index. turnsToWait converts the arrival
	/// animation time from seconds to turns.
	/// </summary>
	private void SetBonusBuildingToArrive ()
	{
		mapState = MapState.arriving;
		turnsToWait = PUtils.RoundToInt (bonusBuildingArrivalTime * GameMap.TURNS_PER_SECOND);
		maxTurnsToExpire = Config.Map.bonusBuildingStayingTime [bonusBuildingNo - 1];
		turnsToExpire = maxTurnsToExpire;
		
	}
	
	/// <summary>
	/// Call order matters. adata must exist before the type checks below read it. Hit points use
	/// the side's controller, fetched after DoInit. Occupancy, scrap rates and icons are all set
	/// before SetSide and SetGraphicAsset refresh the visuals.
	/// </summary>
	public void Init (int no, int bonusBotsForEnemy, int bonusBotsForPlayer, int enemyInitialBonusScrap, int playerLevel)
	{
		
		adata = new BuildingArcheTypeData (buildingType, spawnSpeed);
		mapState = MapState.normal;
		turnsToWait = 0;
		maxTurnsToExpire = 0;
		turnDelayInExpiration = 0;
		// XSize and YSize depend only on buildingType, so these halves are valid before DoInit.
		xExtra = (XSize () - 1) / 2;
		yExtra = (YSize () - 1) / 2;
		
		Entity myEntity = Entity.enemyBuilding;
		int botLevel = NanoBotModel.basicModel.enemyLevel;
		float hackHpMultiplier = 1f;
		int maxHp = adata.body;
		
		if (adata.btype == MainType.bonusBuilding) {
			// A bonus building numbered 0 has no timer entry, so it is parked as gone and skipped
			// by RunTurn.
			if (bonusBuildingNo > 0) {
				mapState = MapState.normal;
				maxTurnsToExpire = Config.Map.bonusBuildingStayingTime [bonusBuildingNo - 1];
				turnsToExpire = maxTurnsToExpire;
				Invoke("ResetBonusBuildingAnimations",0f);
			} else {
				Debug.LogWarning ("Bonus building without number found");
				mapState = MapState.gone;
			}
			// Only this branch assigns map inside Init, before the map calls further down.
			map = NanoMainLoop.instance.map;
			hackHpMultiplier = Config.Map.MultiplierForBonusBuildingHp (bonusBuildingNo, botLevel);
			
			counterDamage = Config.Map.BonusBuildingCounterDamage (botLevel);
		} else if (adata.btype == MainType.playerHome) {
			myEntity = Entity.playerBuilding;
			botLevel = NanoBotModel.basicModel.level;
			maxHp = Config.Map.PlayerSpawnHp (playerLevel);
			counterDamage = Config.Map.BaseSpawnCounterDamage (botLevel);
		} else if (IsSpawnPoint ()) {
			hackHpMultiplier = Config.Map.MultiplierForSpawnPointHp (botLevel);
			counterDamage = Config.Map.BaseSpawnCounterDamage (botLevel);
		} else if (IsTurret ()) {
			hackHpMultiplier = Config.Map.MultiplierForTurretHp (botLevel);
		} else {
			counterDamage = Config.Map.genericBuildingCounterDamage;
		}
		
		DoInit (myEntity, no, originalPos, 0, true);
		configureMoving = false;
		spawns = 0;
		lastBiggerWave = 0;
		spawningBiggerWave = false;
		
		controller = map.Controller (this.isEnemy);
		// Two multipliers apply in turn. For maxHp 1000, a base_health hack of 1.2 and a type
		// multiplier of 1.5, body becomes 1200 and then 1800. Conquerable buildings skip the
		// second step.
		body = PUtils.RoundToInt(maxHp * controller.HackMultiplier(HackEffect.base_health));
		if (! IsConquerable ()) {
			body = PUtils.RoundToInt(body * hackHpMultiplier);
		}
		hpLeft = body;
		
		// A bonus building marked gone takes no cells on the map.
		if (mapState == MapState.normal) {
			map.MarkBuildingOccupy (this);
		}
		
		botReserve = 0;
		if (! IsSpawnPoint ()) {
			scrap = 0;
			scrapPerTurn = 0;
			secondsToSpawn = 0;
		}
		dps = 0;
		
		if (adata.turret) {
			// Damage per second for display. For 2 shots per second, 10 damage per shot and a
			// level multiplier of 1.5, this gives 30.
			dps = PUtils.RoundToInt(adata.shotsPerSecond * adata.damagePerShot * Config.Map.TurretDamageMultiplier (botLevel));
			nextShotTurn = 0;
			// Scales the range marker to a diameter of twice the range.
			areaOfEffect.localScale = new Vector3 (adata.range*2f, adata.range*2f, 1f);
			areaOfEffect.gameObject.SetActive (true);
			homeDefenderCrusaderRangeIndicator.gameObject.SetActive (false);
		} else if (IsSpawnPoint ()) {
			scrap = isEnemy ? enemyInitialBonusScrap : 0;
			// The rate is chosen so scrap reaches scrapTriggerForWave in secondsToSpawn seconds.
			// The passive spawn hack then speeds it up. secondsToSpawn is recomputed from the
			// final rate, so a 22 second interval with a hack multiplier of 2 reports 11.
			scrapPerTurn = (Config.Map.scrapTriggerForWave
				/ (adata.secondsToSpawn * GameMap.TURNS_PER_SECOND)
				* controller.HackMultiplier (HackEffect.base_passive_spawn)
			);
			secondsToSpawn = PUtils.RoundToInt (Config.Map.scrapTriggerForWave / (scrapPerTurn * GameMap.TURNS_PER_SECOND));
			NanoBotModel modelForNewBots = NanoBotModel.basicModel;
			int thisInitialBotCloudSize = this.initialBotCloudSize;
			// No cloud is spawned while the map is being configured. Bonus bots go to the home's
			// cloud or to an enemy spawn's cloud.
			if (!map.IsConfiguring ()) {
				if (IsPlayerHome ()) {
					thisInitialBotCloudSize += bonusBotsForPlayer;
				} else {
					thisInitialBotCloudSize += bonusBotsForEnemy;
				}
				SpawnInitialCloud (thisInitialBotCloudSize, modelForNewBots);
			}
			areaOfEffect.gameObject.SetActive (false);
			if (controller.HasHack (HackEffect.bot_home_defender) || controller.HasHack (HackEffect.bot_crusader)) {
				homeDefenderCrusaderRangeIndicator.gameObject.SetActive (true);
			} else {
				homeDefenderCrusaderRangeIndicator.gameObject.SetActive (false);
			}
		} else {
			homeDefenderCrusaderRangeIndicator.gameObject.SetActive (false);
		}
		// Shows the footprint plus the minimum building gap on every side.
		int occupyGap = 2 * Config.Multiplayer.buildingMinGap;
		occupyArea.localScale = new Vector3 (XSize () + occupyGap, YSize () + occupyGap, 1f);
		occupyArea.gameObject.SetActive (false);
		
		// The range grid and icon are created once and kept across re-Init. Later calls reuse
		// them, and the icon only re-reads this building.
		if (rangeHere == null && IsSpawnPoint ()) {
			rangeHere = new RangeGrid (map.refGrid, 0);
		}
		
		if (icon == null) {
            icon = NanoMainLoop.instance.hud.AddBuildingIcon(this);
		} else {
			icon.Init (this);
		}
		
		// Only conquerable and score buildings take their side from startsAsFriendly. Others keep
		// the entity chosen above.
		if (IsConquerable() || buildingType == MainType.score) {
			SetSide (startsAsFriendly);
		}
		SetGraphicAsset();

		friendlyTurretShooting.SetActive(false);
		enemyTurretShooting.SetActive(false);

		UpdateAttackWarning(true);
		ResetAnimations ();
	}
	
	public override void Clear ()
	{
		if (icon != null) {
			icon.gameObject.SetActive(false);
		}
		base.Clear ();
	}
	
	/// <summary>
	/// Footprint width in cells: home 7, bonus 5, turret 3, weak enemy spawn 5, and 7 for every
	/// other type. YSize gives home 7, turret 3 and 5 for the rest.
	/// </summary>
	public int XSize ()
	{
		if (buildingType == MainType.playerHome) {
			return 7;
		} else if (buildingType == MainType.bonusBuilding) {
			return 5;
		} else if (this.IsTurret ()) {
			return 3;
		}
		//MainType.toughEnemy
		if (buildingType == MainType.weakEnemy) {
			return 5;
		}
		return 7;
	}
	
	public int YSize ()
	{
		if (buildingType == MainType.playerHome) {
			return 7;
		} else if (this.IsTurret ()) {
			return 3;
		} else {
			return 5;
		}
	}
	
	public bool IsTurret ()
	{
		return BuildingArcheTypeData.IsTurret (this.ActualType ());
	}
	
	public bool IsConquerable ()
	{
		return this.IsTurret () || this.buildingType == MainType.corpseImprovement;
	}

    public bool IsSpawnPoint()
    {
        return BuildingArcheTypeData.IsSpawnPoint(this.ActualType());
    }

	public bool IsPlayerHome ()
	{
		return (buildingType == MainType.playerHome);
	}

	public bool IsEnemySpawn ()
	{
		return (isEnemy && IsSpawnPoint());
	}
	
	public bool IsBonusBuilding ()
	{
		return (ActualType () == MainType.bonusBuilding);
	}
	
	/// <summary>
	/// True while a bonus building is still on the map: arriving, normal or about to leave, and not
	/// destroyed.
	/// </summary>
	public bool NonHandledBonusBuilding ()
	{
		return IsBonusBuilding () && !IsDestroyed () && (mapState == MapState.arriving || mapState == MapState.normal || mapState == MapState.aboutToLeave);
	}
	
	/// <summary>
	/// A pending bigger wave raises the scrap needed by bigWaveScrapThresholdMultiplier, so the
	/// wave fires later with more scrap.
	/// </summary>
	public int SpawnThreshold ()
	{
		int mySpawnThreshold = Config.Map.scrapTriggerForWave;
		if (spawningBiggerWave) {
			mySpawnThreshold = PUtils.RoundToInt (mySpawnThreshold * Config.Map.bigWaveScrapThresholdMultiplier);
		}
		return mySpawnThreshold;
	}
	
	/// <summary>
	/// Fraction of the bonus timer left, for example 300 of 600 turns gives 0.5. Buildings without
	/// a timer return -1.
	/// </summary>
	public float TimePercentLeft (int turn)
	{
		if (maxTurnsToExpire > 0) {
			return turnsToExpire*1f/maxTurnsToExpire;
		} else {
			return -1;
		}
	}
	
	public float ScrapPercent ()
	{
		return Mathf.Clamp01(scrap*1f/SpawnThreshold());
	}
	
	// Moving
	
	public override bool CanBeMoved()
	{
		return ! IsPlayerHome ();
	}
	
	/// <summary>
	/// Occupancy is updated with the same flag BlowUp uses for a building leaving play. EndMoving
	/// marks it again at the new position.
	/// </summary>
	public override void StartMoving()
	{
		map.MarkBuildingOccupy (this, true);
		base.StartMoving ();
	}
	
	public override void UpdatePosWhenMoving(Pos pos)
	{
		base.UpdatePosWhenMoving (pos);
		icon.Init(this);
	}
	
	public override void EndMoving()
	{
		map.MarkBuildingOccupy (this);
		base.EndMoving ();
	}
	
	/// <summary>
	/// Scales the scrap rate and refreshes the reported interval. A multiplier of 2 turns a 22
	/// second interval into 11.
	/// </summary>
	public void ModifySpawnSpeed (float multiplier)
	{
		scrapPerTurn *= multiplier;
		secondsToSpawn = PUtils.RoundToInt (Config.Map.scrapTriggerForWave / (scrapPerTurn * GameMap.TURNS_PER_SECOND));
		icon.UpdateSpawnBar ();
	}
	
	/// <summary>
	/// A wave converts stored scrap into bots. A non-wave call only releases botReserve. After a
	/// nuke, the wave option is forced off.
	/// </summary>
	void InitTurnSpawn (bool asWave, bool asPostNuke = false)
	{
		NanoBotModel modelForNewBots = NanoBotModel.basicModel;
		if (asPostNuke) {
			asWave = false;
		}
		int max;
		if (asWave) {
			float scrapToOneBot = Config.Map.botSizeToScrapMultiplier;
			if (spawningBiggerWave) {
				// lastBiggerWave is set to spawns + 1 because SpawnBots below raises spawns for
				// this very wave.
				scrap *= Config.Map.bigWaveScrapMultiplier;
				lastBiggerWave = spawns + 1;
				spawningBiggerWave = false;
			}
			// The remainder stays as scrap. With 105 scrap and 10 per bot, 10 bots spawn and 5
			// scrap carries over.
			max = Mathf.FloorToInt(scrap/scrapToOneBot);
			scrap -= max * scrapToOneBot;
			SpawnBots(max, modelForNewBots, false);
			if (isEnemy) {
				// Enemy spawns roll after each wave for the next one to be bigger. The chance
				// depends on how many waves have passed since the last bigger one.
				float chance = Config.Map.ChanceForBiggerWave (map.mapRoot.specialRule, spawns - lastBiggerWave);
				spawningBiggerWave = (map.rnd.NextDouble () < chance);
				if (spawningBiggerWave) {
                    map.master.hud.WarnAboutBigWave();
				}
				
			}
		} else {
			// The whole reserve is taken out. SpawnBots puts back whatever it cannot place, up to
			// the reserve cap.
			int bots = botReserve;
			botReserve -= bots;
			SpawnBots(bots, modelForNewBots, true);
		}
	}
	
	/// <summary>
	/// xm and ym flip the loops so that scanning starts on the side facing the map centre. A
	/// building in the left half gets xm = -1, so x = -seg maps to pos.x + seg. The parity term
	/// shifts the midpoint by the other coordinate's odd or even value. upDownFirst is true when
	/// the building is farther from centre horizontally than vertically.
	/// </summary>
	void SetHandleOrder (out int xm, out int ym, out bool upDownFirst)
	{
		xm = 1;
		if (pos.x < (GameMap.XSIZE + (pos.y%2))/2) {
			xm = -1;
		}
		ym = 1;
		if (pos.y < (GameMap.YSIZE + (pos.x%2))/2) {
			ym = -1;
		}
		upDownFirst = Mathf.Abs(pos.x*2 - GameMap.XSIZE) > Mathf.Abs(pos.y*2 - GameMap.YSIZE);
	}
	
	/// <summary>
	/// Visits only the ring of cells just outside the footprint. With xExtra 3 and yExtra 2, that
	/// is the border of a 9 by 7 box: 63 - 35 = 28 cells. When upDownFirst is false, the segments
	/// and coordinates are swapped together, so the ring keeps the building's shape.
	/// </summary>
	int WorkAroundBuilding (SpawnPhase phase, int max, NanoBotModel model, int botLevel)
	{
		int actual = 0;
		int xm, ym;
		bool upDownFirst;
		SetHandleOrder (out xm, out ym, out upDownFirst);
		int xSegment = (upDownFirst) ? (1 + xExtra) : (1 + yExtra);
		int ySegment = (upDownFirst) ? (1 + yExtra) : (1 + xExtra);
		Pos spawnTo;
		for (int x = -xSegment; x <= xSegment; x++) {
			for (int y = -ySegment; y <= ySegment; y++) {
				// The break leaves only the inner loop. Later outer passes break at once because
				// actual stays at max.
				if (actual >= max)
					break;
				if (!(x == -xSegment || x == xSegment || y == -ySegment || y == ySegment)) {
					continue;
				}
				if (upDownFirst) {
					spawnTo = new Pos (pos.x + x * xm, pos.y + y * ym);
				} else {
					spawnTo = new Pos (pos.x + y * xm, pos.y + x * ym);
				}
				Occupier occ = map.OccupierIn (spawnTo);
				if (occ.type == Entity.none && phase == SpawnPhase.empty) {
					if (map.SpawnToEmpty (spawnTo, this, model, botLevel)) {
						actual++;
					}
				} else if (occ.type == Entity.corpse && phase == SpawnPhase.corpse) {
					// A corpse spawn is counted without checking a result, unlike the other two
					// phases.
					map.SpawnToCorpse (occ, spawnTo, this, model, botLevel);
					actual++;
				} else if (occ.type == Entity.breakable && phase == SpawnPhase.breakable) {
					if (map.SpawnToBreakable (occ, spawnTo, this, model, botLevel)) {
						actual++;
					}
				}
			}
		}
		return actual;
	}
	
	/// <summary>
	/// Tries free, then corpse, then breakable cells. Only the free-cell pass is capped by
	/// MaxBotsSpawn, and later passes aim for max - actual. Bots still unplaced go to botReserve.
	/// </summary>
	public void SpawnBots (int max, NanoBotModel model, bool asRefill)
	{
		if (! asRefill) {
			spawns ++;
		}
		int botLevel = isEnemy ? model.enemyLevel : model.level;
		int actual = 0;
		int appliedMax = Mathf.Min(max, map.MaxBotsSpawn (this.controller, max));
		
		actual += WorkAroundBuilding (SpawnPhase.empty, appliedMax, model, botLevel);
		int remains = max - actual;
		if (remains > 0) {
			actual += WorkAroundBuilding (SpawnPhase.corpse, remains, model, botLevel);
			remains = max - actual;
		}
		if (remains > 0) {
			actual += WorkAroundBuilding (SpawnPhase.breakable, remains, model, botLevel);
			remains = max - actual;
		}
		if (remains > 0) {
			// The reserve is capped. With 5 unplaced, 10 in reserve and a cap of 12, the reserve
			// becomes 12.
			botReserve = Mathf.Min (remains + botReserve, Config.Map.maxBotReserve);
		}
	}
	
	/// <summary>
	/// Fills growing rings around the centre until max bots are placed or the radius reaches 8.
	/// Each pass covers squared distances strictly between the old radius squared and (new radius +
	/// 1) squared. Starting at radius 2, the first band is 4 &lt; d² &lt; 16, inside a box of plus
	/// or minus 3. Consecutive bands overlap, but only free cells are used. spawns is raised even
	/// when max is below 1.
	/// </summary>
	private void SpawnInitialCloud (int max, NanoBotModel model)
	{
		spawns ++;
		if (max < 1) {
			return;
		}
		int botLevel = isEnemy ? model.enemyLevel : model.level;
		int xm, ym;
		bool upDownFirst;
		SetHandleOrder (out xm, out ym, out upDownFirst);
		int minSquare = Mathf.Min (xExtra, yExtra);
		int maxSquare = 8;
		int actual = 0;
		while (minSquare < maxSquare) {
			Pos spawnTo;
			int minSq = minSquare*minSquare;
			minSquare++;
			int maxSq = (minSquare + 1) * (minSquare + 1);
			for (int x = -minSquare; x <= minSquare; x++) {
				for (int y = -minSquare; y <= minSquare; y++) {
					int distSquare = x*x + y*y;
					if (distSquare >= maxSq || distSquare <= minSq) {
						continue;
					}
					if (upDownFirst) {
						spawnTo = new Pos (pos.x + x * xm, pos.y + y * ym);
					} else {
						spawnTo = new Pos (pos.x + y * xm, pos.y + x * ym);
					}
					if (map.OccupierIn (spawnTo).type == Entity.none) {
						if (map.SpawnToEmpty (spawnTo, this, model, botLevel)) {
							actual++;
							if (actual == max) return;
						}
					}
				}
			}
		}
		if (actual < max && NanoMeta.debugLogging) {
			Debug.Log ("Could not spawn the entire initial wave, spawned " + actual + " vs requested " + max);
		}
	}
	
	/// <summary>
	/// Destroyed and non-spawn buildings ignore scrap. The player side's income is scaled by the
	/// map's inflation multiplier, and the total is capped at maxScrapPerBuilding.
	/// </summary>
	public void GetScrap (float value)
	{
		if (this.IsDestroyed()) {
			return;
		}
		if (IsSpawnPoint ()) {
			float scrapInflation = this.isEnemy ? 1f : map.scrapInflationMultiplier;
			scrap = Mathf.Min (Config.Map.maxScrapPerBuilding, scrap + value * scrapInflation);
		}
	}
	
	/// <summary>
	/// Empties scrap and refills the reserve to the configured starting cloud size.
	/// </summary>
	public void ResetReserve()
	{
		if (this.IsDestroyed()) {
			return;
		}
		if (IsSpawnPoint ()) {
			scrap = 0;
			botReserve = initialBotCloudSize;
		}
	}
	
	public void GetCorpse (NanoBot bringer)
	{
		if (this.IsDestroyed()) {
			return;
		}
		// Corpse value is scaled by the recycle hack and by the side's extra corpse production.
		GetScrap(Config.Map.scrapFromCorpse * controller.HackMultiplier (HackEffect.base_recycle)
		         * map.Controller(this.isEnemy).extraCorpseProduction);
	}
	
	/// <summary>
	/// Never lowers scrap. It only raises it to the threshold, so the next spawn-point turn fires a
	/// wave.
	/// </summary>
	public void FillScrap ()
	{
		scrap = Mathf.Max (scrap, SpawnThreshold ());
	}
	
	/// <summary>
	/// Finds the nearest opposing, non-immune bot in range. Normal bots (slot 0) win over elites
	/// (slot 1). Elites are considered only until a normal target exists. Exactly one shot is fired
	/// per call. If nothing is hit, nextShotTurn is not advanced, so the check repeats every turn.
	/// </summary>
	void CheckToShoot (int turn)
	{
		if (targetHits == null) {
			targetHits = new int[2];
			targetRange = new int[2];
			shootTarget = new NanoBot[2];
		}
		for (int i=0;i<2;i++) {
			shootTarget[i] = null;
		}
		NanoBot bot;
		for (int i=0;i<map.nanoBots.Length;i++) {
			bot = map.nanoBots[i];
			if (bot == null) continue;
			if (! bot.IsBot()) continue;
			if (bot.isEnemy == isEnemy) continue;
			if (bot.model.IsImmuneToTurrets ()) {
				continue;
			}
			int squaredRange = pos.SquaredRangeTo(bot.pos);
			if (squaredRange >= adata.squaredRangeLimit) {
				continue;
			}
			int priority = BotPriority (bot);
			if (priority > 0 && shootTarget[0] != null) {
				continue;
			}
			if (shootTarget [priority] == null || targetRange[priority] > squaredRange) {
				shootTarget[priority] = bot;
				targetRange [priority] = squaredRange;
				targetHits [priority] = 1;
			} else if (targetRange [priority] == squaredRange) {
				// Reservoir sampling among equally near bots of one priority: the k-th tie
				// replaces the current pick with chance 1/k, so each tied bot ends up chosen with
				// equal odds. The count is raised first, so the second bot at that range takes
				// over with chance 1/2.
				if (map.rnd.Next (++ targetHits [priority]) == 0) {
					shootTarget[priority] = bot;
				}
			}
		}
		// Slot 0 is checked first, so an elite is shot only when no normal bot was in range.
		for (int j = 0; j < 2; j ++) {
			if (shootTarget [j] != null) {
				Shoot (turn, shootTarget [j]);
				if(isEnemy) {
					enemyTurretShooting.SetActive(true);
				} else {
					friendlyTurretShooting.SetActive(true);
				}
				return;
			}
		}
		if(isEnemy) {
			enemyTurretShooting.SetActive(false);
		} else {
			friendlyTurretShooting.SetActive(false);
		}
	}
	
	int BotPriority (NanoBot bot)
	{
		if (bot.model.Elite ()) {
			return 1;
		}
		return 0;
	}
	
	/// <summary>
	/// A turret_resistance reducer below 1 scales damage and marks the hit as hack-affected. Shot
	/// timing keeps fractional intervals: at 3.33 turns per shot starting from 0, shots fall on
	/// turns 0, 4, 7 and 10. If the turret idled more than a turn, the schedule restarts from the
	/// current turn instead of catching up.
	/// </summary>
	void Shoot (int turn, NanoBot target)
	{
		float damage = adata.damagePerShot;
		bool byHack = false;
		float turretResistance = target.controller.HackReducer (HackEffect.turret_resistance);
		if (turretResistance < 1f) {
			damage *= turretResistance;
			byHack = true;
		}
		target.TakeDamage(damage, byHack, false);
		float turnsPerShot = GameMap.TURNS_PER_SECOND/adata.shotsPerSecond;
		if (nextShotTurn <= turn - 1) {
			nextShotTurn = turn + turnsPerShot;
		} else {
			nextShotTurn += turnsPerShot;
		}
	}
	
	/// <summary>
	/// Gates run in order: map running, not destroyed, not gone. Then bonus arrival, visuals and
	/// warnings are handled, then any wait, state transitions and the bonus timer. Only buildings
	/// without a timer reach points, spawning and shooting.
	/// </summary>
	public void RunTurn (int turn)
	{
		if (!map.Running ()) {
			return;
		}
		if (IsDestroyed ()) {
			return;
		}
		if (mapState == MapState.gone) {
			return;
		}
		if (mapState == MapState.hidden) {
			// Bonus numbers past the arrival table never arrive.
			if (bonusBuildingNo > Config.Map.bonusBuildingArrivalTurn.Length) {
				return;
			}
			int turnArrive = Config.Map.bonusBuildingArrivalTurn [bonusBuildingNo - 1];
			// Arrival starts that many turns early, so the landing animation ends on the scheduled
			// turn.
			if (turn >= turnArrive - this.bonusBuildingArrivalTime * GameMap.TURNS_PER_SECOND) {
				SetBonusBuildingToArrive ();
			}
		}

		if(IsArrivingOrDeparting ()) {
			SetGraphicAsset ();
		}
		
		UpdateAttackWarning();

		if (this.turnsToWait > 0) {
			turnsToWait--;
			
			return;
		}
		if (mapState == MapState.arriving) {
			//wait till arrival is over
			map.MarkBuildingOccupy (this);
			mapState = MapState.normal;
			icon.Init (this);
			SetGraphicAsset ();
		} else if (mapState == MapState.departing) {
			if (NanoMeta.debugLogging) {
				Debug.Log ("...turning off departing rocket");
			}

			mapState = MapState.gone;
			SetGraphicAsset ();
			return;
		}
		
		// Bonus buildings end their turn here: no points, scrap or shooting. Accelerated maps
		// drain the timer by multiplierForDepartureSpeedAtEnd per turn.
		if (maxTurnsToExpire > 0) {
			// bonus building
			int timeModifier = map.AccelerateBonusBuildings () ? Config.Map.multiplierForDepartureSpeedAtEnd : 1;
			if (turnsToExpire <= 0) {
				BlowUp(true);
			} else  {
				if (turnDelayInExpiration > 0) {
					turnDelayInExpiration -= timeModifier;
				} else {
					turnsToExpire -= timeModifier;
				}
				if (mapState == MapState.normal && turnsToExpire < Config.Map.bonusBuildingDepartureWarningThreshold * GameMap.TURNS_PER_SECOND) {
					if (NanoMeta.debugLogging) {
						Debug.Log ("Starting departure engines for bonus building in " + pos);
					}
					mapState = MapState.aboutToLeave;
					bonusBuildingAnimator.SetTrigger("startEngines");
				}
			}
			return;
		}
		
		// The current scrap is added to the side's points every turn.
		map.gameStats.AddPoints (scrap, isEnemy);
	
		// points generator
		if (IsSpawnPoint ()) {
			GetScrap (scrapPerTurn);
			int mySpawnThreshold = SpawnThreshold ();

			// After a nuke, a spawn point that has a reserve releases it first, even if a wave is
			// due.
			if (map.OnNukeAftermath() && botReserve > 0) {
				InitTurnSpawn (false, true);
			} else if (scrap >= mySpawnThreshold) {
				InitTurnSpawn (true);
			} else if (botReserve > 0) {
				InitTurnSpawn (false);
			}
		}
		
		if (adata.shotsPerSecond > 0 && nextShotTurn <= turn) {
			CheckToShoot (turn);
		}
	}
	
	/// <summary>
	/// Negative damage raises hpLeft but does not count as a hit for the warning. Any hit on a
	/// running bonus timer resets the freeze delay. At zero hit points, conquerable buildings pass
	/// to the other side and others blow up.
	/// </summary>
	public void TakeDamage (float damage)
	{
		hpLeft -= damage;
		if (damage > 0) {
			damagedThisTurn = true;
		}
		if (!isEnemy && IsSpawnPoint ()) {
			map.playerHomeDamageTaken += damage;
			Achievement.HomeTakesDamage ();
		}
		if (maxTurnsToExpire > 0 && turnsToExpire > 0) {
			turnDelayInExpiration = PUtils.RoundToInt (Config.Map.bonusBuildingTimeoutFreezeFromHit * GameMap.TURNS_PER_SECOND);
		}
		if (hpLeft <= 0) {
			if (this.IsConquerable ()) {
				// Passing isEnemy makes the building switch away from its current side: an enemy
				// building becomes the player's and vice versa.
				SwitchSides (isEnemy);
			} else {
				BlowUp (false);
			}
		}
	}
	
	/// <summary>
	/// Spawn points spend one reserve bot per call on extra damage. They spend a second one when
	/// more than 20 remain and the total is still below the attacker's hit points. For counter 5,
	/// bot damage 3, reserve 25 and attacker 20: 5 + 3 = 8 &lt; 20, so the result is 11 and the
	/// reserve drops to 23.
	/// </summary>
	public float DamageVsAttackers (float attackerHpLeft)
	{
		if (this.IsSpawnPoint ()) {
			float ret = counterDamage;
			if (botReserve > 0) {
				botReserve--;
				float botReserveDmg = NanoBotModel.basicModel.FinalAtk (isEnemy) * Config.Map.botReserveAtkMultiplier;
				ret += botReserveDmg;
				if (botReserve > 20 && ret < attackerHpLeft) {
					botReserve--;
					ret += botReserveDmg;
				}
			}
			return ret;
		} else if (this.IsTurret ()) {
			return 0f;
		} else {
			return counterDamage;
		}
	}
	
	public void SwitchSides (bool toPlayer = true)
	{
		SetSide (toPlayer);
		hpLeft = body;
		friendlyTurretShooting.SetActive (false);
		enemyTurretShooting.SetActive (false);
		if (buildingType == MainType.corpseImprovement) {
			// SetSide has already changed isEnemy, so the first controller is the new owner's.
			map.Controller (this.isEnemy).changeCorpseProduction (BuildingArcheTypeData.corpseProductionImprovement);
			map.Controller (!this.isEnemy).changeCorpseProduction (-BuildingArcheTypeData.corpseProductionImprovement);
		}
	}
	
	public void SetSide (bool toPlayer)
	{
		isEnemy = !toPlayer;
		type = (toPlayer) ? Entity.playerBuilding : Entity.enemyBuilding;
		SetMaterial ();
		// Occupancy is skipped only in the editor outside play mode.
		if (! Application.isEditor || Application.isPlaying) {
			map.MarkBuildingOccupy (this);
		}
	}

	/// <summary>
	/// A timeout on a bonus building keeps its type, so IsDestroyed stays false and RunTurn can
	/// finish the five-second departure and then set gone. Every other case marks the building
	/// destroyed and frees its cells. Capture is reported only for bonus buildings destroyed by
	/// damage and for enemy spawn points.
	/// </summary>
	public void BlowUp (bool timeout = false)
	{
		hpLeft = 0;
		if (buildingType == MainType.bonusBuilding && timeout) {
			//arrival to nothing
			map.MarkBuildingOccupy (this, false, true);
			mapState = MapState.departing;
			bonusBuildingAnimator.SetTrigger("flyAway");
			nanoAudio.Play (nanoAudio.fx.bonusBuildingDeparts, NanoAudio.ChannelType.Fx);
			turnsToWait = 5 * GameMap.TURNS_PER_SECOND;
		} else {
			type = (type == Entity.playerBuilding) ? Entity.playerDestroyed : Entity.enemyDestroyed;
			map.MarkBuildingOccupy (this, true);
			BlowUpFxs ();
		}

		SetGraphics (true);
		
		if (buildingType == MainType.bonusBuilding) {
			if (!timeout && bonusBuildingNo > 0) {
				map.BonusBuildingCaptured (bonusBuildingNo);
			}
		} else if (IsSpawnPoint () && isEnemy) {
			map.EnemySpawnPointCaptured ();
		}
		damagedThisTurn = false;
		UpdateAttackWarning();
	}
	
	void BlowUpFxs ()
	{
		IngameCamera.instance.Shake (2.5f, 0.2f);
		nanoAudio.Play (nanoAudio.fx.baseDies, NanoAudio.ChannelType.Fx);
	}

	public void Heal (int pts)
	{
		hpLeft = Mathf.Min(hpLeft + pts, body);	
	}
	
	/// <summary>
	/// Entity.none also counts as destroyed.
	/// </summary>
	public bool IsDestroyed ()
	{
		return (this.type == Entity.enemyDestroyed || this.type == Entity.playerDestroyed || this.type == Entity.none);
	}
	
	/// <summary>
	/// Requires an on-map state and a live, non-destroyed type.
	/// </summary>
	public bool IsActive ()
	{
		return (this.mapState == MapState.normal || mapState == MapState.aboutToLeave)
			&& (this.type == Entity.enemyBuilding || this.type == Entity.playerBuilding);
	}

	bool IsArrivingOrDeparting ()
	{
		return (mapState == MapState.arriving || mapState == MapState.departing);
	}

	public Entity SpawnEntity ()
	{
		// Every type except playerBuilding, including the destroyed ones, yields enemyBot.
		return (this.type == Entity.playerBuilding) ? Entity.playerBot : Entity.enemyBot;
	}
	
	// ------
	// GFX
	// -------
	
	public void SetGraphicAsset ()
	{
		SetMaterial ();
	}
	
	#region implemented abstract members of FieldEntity

    protected override void SetMaterial()
    {
        if (buildingType == MainType.undefined) { return; } // workaround for Prefab editing
        GameObject mySetting = null;
        // A hidden building passes null, which turns off every intact and destroyed asset.
        if (mapState == MapState.hidden) {
        } else if (this.type == Entity.playerDestroyed || this.type == Entity.enemyDestroyed) {
            mySetting = destroyed.ByType(buildingType, isEnemy);
        } else {
            mySetting = intact.ByType(buildingType, isEnemy);
        }
        intact.SetAsActive(mySetting);
        destroyed.SetAsActive(mySetting);
        areaOfEffect.gameObject.SetActive(this.IsTurret());
        if (this.IsSpawnPoint() && isEnemy)
        {
            SetTechLevelIndicator(map.mapRoot.enemyTechLevel);
        }
        else
        {
            // -99 is below every threshold, so all tech level indicators are hidden.
            SetTechLevelIndicator(-99);
        }
        if (Application.isPlaying)
        {
            // Draw depth follows the row just below the building's position.
            SetSpriteDepth(pos.y - 1);
        }
    }

    /// <summary>
    /// Levels map to indicators as follows: 2 to 4 gives 0, 5 to 6 gives 1, 7 to 8 gives 2, 9 gives
    /// 3, and 10 or more gives 4. Below 2, none is shown. An index past the array leaves every
    /// indicator off.
    /// </summary>
    public void SetTechLevelIndicator (int techLevel)
	{
		int tlIndex = -1; // none
		if (techLevel >= 10) {
			tlIndex = 4;
		} else if (techLevel >= 9) {
			tlIndex = 3;
		} else if (techLevel >= 7) {
			tlIndex = 2;
		} else if (techLevel >= 5) {
			tlIndex = 1;
		} else if (techLevel >= 2) {
			tlIndex = 0;
		}
		for (int i = 0; i < enemySpawnTechLevelIndicators.Length; i++) {
			enemySpawnTechLevelIndicators [i].SetActive (i == tlIndex);
		}
	}

	/// <summary>
	/// At init it enables the warning and removes the home-only warning objects from other
	/// buildings. Later calls show whether damage arrived since the previous call, then clear the
	/// flag.
	/// </summary>
	void UpdateAttackWarning (bool init = false)
	{
		if (init) {
			attackWarning.gameObject.SetActive (true);
			if(!IsPlayerHome ()) {
				for (int i = 0; i < playerBaseWarnings.Length; i++) {
					UnityEngine.Object.Destroy(playerBaseWarnings [i].gameObject);
				}
			}
			damagedThisTurn = false;
		} else {
			attackWarning.SetBool ("isActive", damagedThisTurn);
			damagedThisTurn = false;
		}
	}

	/// <summary>
	/// Plays the deploy sound and lets the map activate the player's bots.
	/// </summary>
	public void PlayerHomeLanded ()
	{
		nanoAudio.Play (nanoAudio.fx.baseDeploy, NanoAudio.ChannelType.Fx);
		map.ActivatePlayerBots ();
	}

	#endregion
	
}
