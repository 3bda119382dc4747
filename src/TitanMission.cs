/*
 * Holds a titan mission that assigns three hero models to a timed task, along with the static pool
 * of missions; missions stays null until ClearAllMissions creates it. Recreate and FillMissions
 * build missions through Fill. Fill picks a blueprint mission while pieces are still needed, and
 * otherwise retries TryFill and FinalFill until the stub's power requirement is reachable and,
 * after a discard, differs from the discarded mission. Start sets endTime, and GetTimeLeft moves a
 * mission from progress to completed. The static helpers count, time and check startability across
 * the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;


public class TitanMission {

	public enum State : int {
		fresh = 0,
		progress = 1,
		completed = 2,
		claimed = 3
	};

	/// <summary>
	/// Moves fresh to progress in Start, then to completed in GetTimeLeft once time runs out.
	/// </summary>
	public State state;
	public int level;
	public int powerRequirement;

	public NanoBotModel.HeroRole bonusRole;

	public int duration;

	public int cost;
	public int shots;

	public bool blueprint;
	public int variantIndex;
	/// <summary>
	/// Checksum of the mission discarded by Recreate, or 0, so a reroll can reject an identical
	/// mission.
	/// </summary>
	private int lastChecksum;
	// variables set later
	public int endTime;
	public NanoBotModel[] heroes;

	private static readonly int nHeroes = 3;

	public static List<TitanMission> missions {
		get;
		private set;
	}
	public static readonly int MAX_MISSIONS = 3;
	public static int startableFresh = 0;	// how many missions are fresh and startable with current titan bots?


	public TitanMission(bool empty = false) {
		BaseInit();
	}

	public void FillAsLevel(int lvl) {
		// The stub table is indexed by the raw lvl while level is clamped to 1..10, so lvl 0 reads
		// entry 0 but stores level 1.
		Config.MissionStub[] variants = Config.missionStubs[lvl];
		level = Mathf.Clamp(lvl, 1, 10);	// level 11 not yet supported set up
		variantIndex = PUtils.Rnd(0, variants.Length - 1);
		Config.MissionStub stub = variants[variantIndex];
		powerRequirement = stub.power;
		duration = stub.duration;
		cost = stub.cost;
		shots = nHeroes;
	}

	public void Start(int now, int cash) {
		state = State.progress;
		endTime = now + duration;
		AnalyticsHub.TrackMissionStart(this);
		// The mission is no longer fresh, so the startable count is recomputed.
		UpdateCouldStartNewMission (cash);
	}

	private int CountChecksum() {
		// For example, level 4, variant 2 and role 3 give 423.
		return level * 100 + variantIndex * 10 + (int)bonusRole;
	}

	public int GetTimeLeft(int now) {
		// Returns 0 before the mission starts or when now is not positive. When time has run out
		// it also marks the mission completed; for example, endTime 500 at now 520 returns 0.
		if (endTime > 0 && now > 0) {
			int timeLeft = endTime - now;
			if (timeLeft <= 0) {
				state = State.completed;
				timeLeft = 0;
			}
			return timeLeft;
		}
		return 0;	// not yet started
	}

	public int GetCurrentPower() {
		int power = 0;
		for (int i=0; i<heroes.Length; i++) {
			power += heroes[i].MissionPower(bonusRole);
		}
		return power;
	}

	public int SameRoleHeroes() {
		int same = 0;
		for (int i=0; i<heroes.Length; i++) {
			if (heroes[i].heroRole == bonusRole) {
				same++;
			}
		}
		return same;
	}

	public void SkipTimer(int now) {
		// The next GetTimeLeft call returns 0 and completes the mission.
		endTime = now;
	}

	public void SetHero(int index, NanoBotModel hero) {
		heroes [index] = hero;
	}

	public void ClearHero(int index) {
		heroes [index] = NanoBotModel.none;
	}

	public void ClearAllHeroes() {
		if (heroes == null) {
			heroes = new NanoBotModel[nHeroes];
		}
		for (int i=0; i<heroes.Length; i++) {
			heroes [i] = NanoBotModel.none;
		}
	}


	public void End(NanoPlayerData pdata) {
		pdata.titanMissionsFinished++;
		Recreate(pdata, false);
	}

	public int PlanetNo() {
		// Level 10 maps to 4 and other levels to level-1; for example, level 3 gives 2.
		return (level == 10 ? 4 : level-1);
	}

	public bool Over() {
		return state == State.completed || state == State.claimed;
	}

	private bool TryFill(bool hasOdd, int minLvl, int maxLvl) {
		// maxLvl 0 means too few elites, so the level-0 stubs are used.
		if (maxLvl == 0) {
			return FinalFill(0);
		}
		int lvl;
		// hasOdd is true when no bot exists on levels 1..maxElite. When it is false, there is a
		// 10% chance of a uniform level; otherwise the level of a random unlocked elite is used.
		// The clamp then allows minLvl..maxLvl+1: with min 2 and max 3, an elite at level 5
		// becomes 4.
		if (!hasOdd && UnityEngine.Random.value < 0.1f) {
			// allow all levels available without regard of odd/even
			lvl = PUtils.Rnd (minLvl, maxLvl);
		} else {
			NanoBotModel elite = NanoBotModel.GetRandomUnlockedElite(true);
			lvl = elite.level;
		}
		lvl = Mathf.Clamp (lvl, minLvl, maxLvl + 1);
		return FinalFill(lvl);
	}

	private bool FinalFill(int lvl) {
		// Succeeds when three heroes with this random bonus role could reach the stub's power
		// requirement.
		bonusRole = (NanoBotModel.HeroRole)PUtils.Rnd(1, 3);
		int maxPowerWithBonus = NanoBotModel.MaxMissionPower(nHeroes, bonusRole);
		FillAsLevel (lvl);
		return powerRequirement <= maxPowerWithBonus;
	}

	private void FillAsBlueprintMission(int baseLevel) {
		if (NanoMeta.debugLogging) {
			Debug.Log("Generate blueprint mission for level " + baseLevel);
		}
		
		// Up to 100 tries. At tries 59, 69, 79, 89 and 99 a base level above 1 drops by one. If no
		// try succeeds, the last fill stays.
		for (int i=0; i<100; i++) {
			if (FinalFill(baseLevel)) break;
			if (baseLevel > 1 && i > 50 && (i%10) == 9) {
				baseLevel--;	// decrease this primary lvl of blueprint mission as it is not working
			}
		}
		blueprint = true;
	}

	private void Fill(NanoPlayerData pdata, bool hadBlueprint) {
		int maxElite = NanoBotModel.HighestLevelElite (false);

		if (NanoBotModel.UnlockedElites() < 2)
			maxElite = 0;

		bool hasOdd = true;
		for (int i=1; i<=maxElite; i++) {
			if (NanoBotModel.HasBotOnLevel(i)) {
				hasOdd = false;
				break;
			}
		}

		int blueprintMissions = BlueprintMissions();
		// BaseInit has already cleared this mission's blueprint flag, so an outgoing blueprint
		// mission is added back into the count here.
		if (hadBlueprint) {
			blueprintMissions ++;
		}

		if (NanoMeta.debugLogging) {
			Debug.Log("--- Creating mission - already has " + blueprintMissions + " blueprint missions, " + pdata.titanMissionsFinished + " missions finished");
		}

		// From the first finished mission on, level-0 blueprint missions are made while the tank
		// still needs more pieces than there are blueprint missions.
		if (pdata.titanMissionsFinished > 0 && NanoBotModel.tank.PiecesStillNeeded() > blueprintMissions) {
			if (NanoMeta.debugLogging)
				Debug.Log("..still need Tank");
			FillAsBlueprintMission (0);
			return;
		}
		// The harvester follows the same rule at level 1, after three finished missions and a
		// random chance.
		if (pdata.titanMissionsFinished > 2 &&
			NanoBotModel.harvester.PiecesStillNeeded() > blueprintMissions &&
			UnityEngine.Random.value < Config.Chest.chanceOfHarvesterPieceDrop) {
			if (NanoMeta.debugLogging)
				Debug.Log("..still need Forge");
			FillAsBlueprintMission (1);
			return;
		}

		int allocatableNeeded = hadBlueprint ? 1 : 0;
		// When a blueprint mission is being replaced, more than one allocatable piece is required.
		if (maxElite > 1 && pdata.BotPiecesAllocatable() > allocatableNeeded) {
			bool dropBlueprint = false;
			if (pdata.PlayerLevel() > NanoBotModel.UnlockedElites()) {
				if (UnityEngine.Random.value < Config.Chest.chanceOfBlueprintDropLotsMissing) {
					dropBlueprint = true;
				}
			} else if (UnityEngine.Random.value < Config.Chest.chanceOfBlueprintDrop) {
				dropBlueprint = true;
			}
			if (dropBlueprint) {
				// Level 2 is used if a locked non-rare exists, otherwise level 3 when maxElite
				// exceeds 2. If neither applies, a regular mission is made.
				if (NanoBotModel.HasLockedNonRare ()) {
					FillAsBlueprintMission (2);
					return;
				}
				if (maxElite > 2) {
					FillAsBlueprintMission (3);
					return;
				}
			}
		}

		int minElite = 1;
		// Level-1 missions stop after either finished-mission limit.
		if (pdata.titanMissionsFinished > Config.MetaBalance.levelOneFinalMissionLimit ||
			(maxElite > 1 && pdata.titanMissionsFinished > Config.MetaBalance.levelOneMissionLimitIfHasUnlockedLevelTwo)) {
			minElite = 2;
		}
		if (NanoMeta.debugLogging) {
			Debug.Log("--- Try to fill regular mission with min " + minElite + " and max " + maxElite + ", with finished: " + pdata.titanMissionsFinished);
		}

		for (int i=0; i<100; i++) {
			// A fill is kept only if it is reachable and differs from the discarded checksum. From
			// try 59, every tenth failure lowers maxElite toward minElite, then minElite toward 1.
			if (TryFill(hasOdd, minElite, maxElite) && CountChecksum() != lastChecksum) {
				break;
			}
			if (i > 50 && (i % 10) == 9) {
				if (maxElite > minElite) {
					// cannot find unique mission for longer
					maxElite --;
				} else if (minElite > 1) {
					minElite --;
				}
			}
		}
	}

	void BaseInit() {
		ClearAllHeroes ();
		endTime = 0;
		blueprint = false;
		state = State.fresh;
	}

	public void Recreate(NanoPlayerData pdata, bool asDiscard) {
		// A discard remembers its checksum; a finished mission resets it to 0 and carries its
		// blueprint flag into Fill.
		bool hadBlueprint = blueprint && !asDiscard;
		if (asDiscard)
			lastChecksum = CountChecksum ();
		else
			lastChecksum = 0;
		BaseInit ();
		bonusRole = (NanoBotModel.HeroRole)PUtils.Rnd (1, 3);
		level = 0; // to be logically filled further
		Fill(pdata, hadBlueprint);
		UpdateCouldStartNewMission (pdata.cash);
	}

	public bool CouldStartWithFreeTitans() {
		NanoBotModel firstAsCombo;
		// Checks sets of one to three distinct models with level above 0 that are not in use, from
		// FIRST_BASIC+1 on. It returns as soon as any partial sum meets the requirement.
		for (int i=NanoBotModel.FIRST_BASIC+1; i < NanoBotModel.models.Length; i++) {
			firstAsCombo = NanoBotModel.models [i];
			if (firstAsCombo.level > 0 && !IsHeroInUse(firstAsCombo)) {
				int firstSum = firstAsCombo.MissionPower(bonusRole);
				if (firstSum >= powerRequirement) {
					return true;
				}
				for (int j=i+1; j < NanoBotModel.models.Length; j++) {
					NanoBotModel secondAsCombo = NanoBotModel.models [j];
					if (secondAsCombo.level > 0 && !IsHeroInUse(secondAsCombo)) {
						int secondSum = firstSum + secondAsCombo.MissionPower(bonusRole);
						if (secondSum >= powerRequirement) {
							return true;
						}
						for (int k=j+1; k < NanoBotModel.models.Length; k++) {
							NanoBotModel thirdAsCombo = NanoBotModel.models [k];
							if (thirdAsCombo.level > 0 && !IsHeroInUse(thirdAsCombo)) {
								int thirdSum = secondSum + thirdAsCombo.MissionPower(bonusRole);
								if (thirdSum >= powerRequirement) {
									return true;
								}
							}
						}
					}
				}
			}
		}
		return false;
	}


	public static void FillMissions(NanoPlayerData pdata) {
		// The pool is capped at the smaller of 3 and the unlocked elite count; for example, 2
		// unlocked elites give 2 missions. Extra missions are never removed.
		int maxMissionNo = Mathf.Min(MAX_MISSIONS, NanoBotModel.UnlockedElites());
		if (missions.Count >= maxMissionNo) {
			UpdateCouldStartNewMission (pdata.cash);
			return;
		}
		while (missions.Count < maxMissionNo) {
			TitanMission mission = new TitanMission(false);
			mission.Fill(pdata, false);
			missions.Add(mission);
		}
		UpdateCouldStartNewMission (pdata.cash);
	}

	public static bool IsHeroInUse(NanoBotModel hero) {
		for (int i=0; i<missions.Count; i++) {
			// Heroes count as in use while they are placed in any fresh or running mission,
			// including this one.
			if (missions[i].state == State.progress || missions[i].state == State.fresh) {
				if (PUtils.Contains(missions[i].heroes, hero)) {
					return true;
				}
			}
		}
		return false;
	}

	public static int BlueprintMissions() {
		int amt = 0;
		for (int i=0; i<missions.Count; i++) {
			if (missions[i].blueprint) {
				amt ++;
			}
		}
		return amt;
	}

	public static void ClearAllMissions() {
		if (missions == null) {
			missions = new List<TitanMission>();
		}
		missions.Clear();
	}

	/// <summary>
	/// ready counts completed missions and !ready counts running ones. Running missions are
	/// refreshed first, so an expired mission counts as ready.
	/// </summary>
	private static int CountMissions(int now, bool ready) {
		int count = 0;
		TitanMission mis;
		for (int i=0; i<missions.Count; i++) {
			mis = missions [i];
			// update state, needed for not updated state
			if (mis.state == State.progress) {
				mis.GetTimeLeft(now);
			}
			if (ready && mis.state == State.completed) {
				count++;
			} else if (!ready && mis.state == State.progress) {
				count++;
			}
		}
		return count;
	}

	public static int MissionsToCollect(int now) {
		return CountMissions (now, true);
	}

	public static int MissionsRunning(int now) {
		return CountMissions (now, false);
	}

	public static int NextMissionFinish() {
		int earliestEnd = 0;
		TitanMission mis;
		for (int i=0; i<missions.Count; i++) {
			mis = missions [i];
			if (mis.state == State.progress) {
				// Returns 0 when no mission is running; LastMissionFinish does the same.
				if (earliestEnd == 0 || mis.endTime < earliestEnd) {
					earliestEnd = mis.endTime;
				}
			}
		}
		return earliestEnd;
	}

	public static int LastMissionFinish() {
		int latestEnd = 0;
		TitanMission mis;
		for (int i=0; i<missions.Count; i++) {
			mis = missions [i];
			if (mis.state == State.progress) {
				if (latestEnd == 0 || mis.endTime > latestEnd) {
					latestEnd = mis.endTime;
				}
			}
		}
		return latestEnd;
	}

	public static void UpdateCouldStartNewMission(int cash) {
		startableFresh = 0;
		TitanMission mis;
		for (int i=0; i<missions.Count; i++) {
			mis = missions [i];
			// A mission counts only when it is fresh, its cost is affordable and free titans can
			// meet its power.
			if (mis.state == State.fresh && cash >= mis.cost) {
				if (mis.CouldStartWithFreeTitans ()) {
					startableFresh++;
				}
			}
		}
	}



	private JSONArray Serialize() {
		JSONArray arr = new JSONArray();
		// Blueprint missions store level+100; for example, a level 4 blueprint is written as 104.
		arr.Add (blueprint ? (level + 100) : level);
		arr.Add (powerRequirement);
		arr.Add ((int)bonusRole);
		arr.Add (duration);
		arr.Add (cost);
		arr.Add (shots);
		arr.Add (endTime);
		NanoBotModel hero;
		// The seven fixed fields are followed by the btype of each elite hero; empty slots are
		// left out.
		for (int i=0; i<nHeroes; i++) {
			hero = heroes [i];
			if (hero != null && hero.Elite()) {
				arr.Add((int)hero.btype);
			}
		}
		return arr;
	}

	public static JSONArray SerializeMissions() {
		return new JSONArray();
	}



	/// <summary>
	/// Reads the fields in the order Serialize writes them, and decodes a stored level above 100 as
	/// a blueprint. Remaining entries fill hero slots from index 0.
	/// </summary>
	private static TitanMission Deserialize(JSONArray arr, int version) {
		TitanMission res = new TitanMission(false);
		int i = 0;
		int storedLevel = (int)arr [i++].Number;
		res.blueprint = storedLevel > 100;
		res.level = storedLevel % 100;
		res.powerRequirement = (int)arr [i++].Number;
		res.bonusRole = (NanoBotModel.HeroRole)(int)arr [i++].Number;
		res.duration = (int)arr [i++].Number;
		res.cost = (int)arr [i++].Number;
		res.shots = (int)arr [i++].Number;
		res.endTime = (int)arr [i++].Number;
		if (res.endTime == 0) {
			res.state = State.fresh;
		} else {
			res.state = State.progress;
		}
		int at = 0;
		while (i < arr.Length) {
			NanoBotModel.Type type = (NanoBotModel.Type)(int)arr [i++].Number;
			res.heroes [at++] = NanoBotModel.Find (type);
		}
		return res;
	}

	/// <summary>
	/// Empties the pool, then refunds the cost as cash for each stored mission that had started.
	/// </summary>
	public static void DeserializeMissions(JSONArray arr, int version, NanoPlayerData pdata) {
		ClearAllMissions();
		for (int i=0; i<arr.Length; i++) {
			TitanMission mis = Deserialize(arr[i].Array, version);
			if (mis.state != State.fresh) {
				pdata.AwardCash(mis.cost, AnalyticsHub.GAIN_MIGRATE);
			}
		}
	}


}
