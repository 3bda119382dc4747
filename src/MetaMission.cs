/*
 * Defines the fixed pool of daily missions and picks new missions for a player's list. Each entry
 * in dailyMissions is a shared MetaMission instance, identified by mid and referenced by
 * MissionProgress objects. FindNewDailyMission shuffles that static array and returns the first
 * entry that passes the unlock, length, elite and duplicate rules, or null. Names and descriptions
 * are looked up through LS, with the hero name filled in when botModel is set. Claim pays the
 * token reward.
 */
using System.Collections.Generic;
using UnityEngine;

public class MetaMission {
	public enum Type {
		none,
		gainStars = 23,
		destroyBonusBuildings,
		destroyEnemyBots = 26,
		destroyEnemyHeroes = 28,
		gainWarpStars = 30,
		winWithHero,
		winPvp
	}

	public enum Length {
		none,
		s,
		m,
		l
	}

	/// <summary>
	/// Used as the unlock map number for the warp-star and hero-kill entries.
	/// </summary>
	private static readonly int enemyTitans = 12; //gave 12 max of NanoMeta.Instance.allMissions.titanmap.maps.Length;

	/// <summary>
	/// Each row holds type, unique mid, text key, target count, length, and the map number that
	/// must be open before the mission is offered. FindById relies on mids staying unique, and the
	/// row order changes because FindNewDailyMission shuffles this array in place.
	/// </summary>
	public static MetaMission[] dailyMissions = {
		//min win
		DailyMission(Type.gainStars, 3, "m.daily.win_stars", 10, Length.s, 1), 
		DailyMission(Type.gainStars, 4, "m.daily.win_stars", 20, Length.m, 6), 
		DailyMission(Type.gainStars, 5, "m.daily.win_stars", 30, Length.l, 20), 

		//warp stars
		DailyMission(Type.gainWarpStars, 7, "m.daily.win_warp_stars", 10, Length.s, enemyTitans), 
		DailyMission(Type.gainWarpStars, 8, "m.daily.win_warp_stars", 20, Length.m, enemyTitans),
		DailyMission(Type.gainWarpStars, 9, "m.daily.win_warp_stars", 30, Length.l, 20),

		//win pvp
		DailyMission(Type.winPvp, 20, "m.daily.win_pvp", 4, Length.s, 6), 
		DailyMission(Type.winPvp, 21, "m.daily.win_pvp", 7, Length.m, 6), 
		DailyMission(Type.winPvp, 22, "m.daily.win_pvp", 10, Length.l, 6), 

		//capture
		DailyMission(Type.destroyBonusBuildings, 15, "m.daily.capture", 10, Length.s, 1), 
		DailyMission(Type.destroyBonusBuildings, 16, "m.daily.capture", 20, Length.m, 6), 

		//kill hard
		DailyMission(Type.destroyEnemyBots, 30, "m.daily.kill_enemy_bots", 5000, Length.s, 1), 
		DailyMission(Type.destroyEnemyBots, 31, "m.daily.kill_enemy_bots", 10000, Length.m, 6), 
		DailyMission(Type.destroyEnemyBots, 32, "m.daily.kill_enemy_bots", 15000, Length.l, 30), 

		//elist bot kill
		DailyMission(Type.destroyEnemyHeroes, 35, "m.daily.kill_enemy_heroes", 10, Length.s, enemyTitans),
		DailyMission(Type.destroyEnemyHeroes, 36, "m.daily.kill_enemy_heroes", 20, Length.m, enemyTitans), 
		DailyMission(Type.destroyEnemyHeroes, 37, "m.daily.kill_enemy_heroes", 30, Length.l, 30), 

		//win with any
		DailyMission(Type.winWithHero, 40, "m.daily.win_with_hero_X", 5, Length.s, 1),
		DailyMission(Type.winWithHero, 41, "m.daily.win_with_hero_X", 8, Length.m, 1), 
		DailyMission(Type.winWithHero, 42, "m.daily.win_with_hero_X", 12, Length.l, 1), 

		//win with punk
		DailyMission(Type.winWithHero, 44, "m.daily.win_with_hero_X", 5, Length.s, 1), 
		DailyMission(Type.winWithHero, 45, "m.daily.win_with_hero_X", 5, Length.s, 1), 
		DailyMission(Type.winWithHero, 46, "m.daily.win_with_hero_X", 8, Length.m, 1), 
	};

	public int mid;
	private string nameId;
	private string descriptionId;
	public Type mtype;
	public int unlockMapNo;
	public Length length;

	public int targetNumber;
	public NanoBotModel botModel;
	public int tokenReward;

	/// <summary>
	/// Mids for a brand-new player's first list: the short star, short bot-kill and short capture
	/// missions.
	/// </summary>
	private static int[] FIRST_EVER_DAILY_MISSIONS = new int[]{3, 30, 15};

	private MetaMission(int mid, string nameId) {
		this.mid = mid;
		this.nameId = nameId;

		targetNumber = 1;
		tokenReward = 0;
		botModel = null;
	}

	public string Name() {
		// With a hero set, the text key receives the hero name as its argument.
		if (botModel != null) {
			return LS.Format(nameId, botModel.Name());
		}
        return LS.Get(nameId);
	}

	public string Description() {
		if (botModel != null) {
			return LS.Format(descriptionId, targetNumber, botModel.Name());
		}
        return LS.Format(descriptionId, targetNumber);
    }

	private static MetaMission DailyMission(Type mtype, int mid, 
		string nameId, int targetNo, Length length, int unlockMapNo) {

        MetaMission mm = new MetaMission(mid, nameId);

        // The description key is derived by appending .desc to the name key.
        mm.descriptionId = nameId + ".desc";
        mm.mtype = mtype;
        mm.unlockMapNo = unlockMapNo;
        mm.length = length;
		// The token reward depends only on mission length.
		mm.tokenReward = Config.MetaBalance.TokensFromMission(length);

		mm.targetNumber = targetNo;
		mm.botModel = null;

        return mm;
    }
	
	public static MetaMission FindById(int mid) {
		// Linear search by mid that returns null for an unknown id.
		for (int i = 0; i < dailyMissions.Length; i++) {
			MetaMission m = dailyMissions[i];
			if (m.mid == mid) {
				return m;
			}
		}
		return null;
	}

	public void Claim(NanoPlayerData pdata) {
		if (tokenReward > 0) {
			pdata.AwardTokens(tokenReward, AnalyticsHub.GAIN_DAILY_MISSION);
		}
		pdata.dailyMissionsClaimed++;
		AnalyticsHub.TrackMetaEvent(AnalyticsHub.EVENT_CLAIM_MISSION, mtype.ToString());
	}

	#region creating dailies
	public static void CreateInitialDailyMissions(List<MissionProgress> mlist) {
		// Replaces the whole list with the three starter missions.
		mlist.Clear();
		for	(int i = 0; i < FIRST_EVER_DAILY_MISSIONS.Length; i++) {
			mlist.Add(new MissionProgress(FindById(FIRST_EVER_DAILY_MISSIONS[i])));
		}
	}

	public static void AddDailyMission(NanoPlayerData pdata, List<MissionProgress> oldMissions, int lastOpenMapNo) {
		// Adds nothing when no mission qualifies.
		MetaMission nmiss = FindNewDailyMission(oldMissions, lastOpenMapNo);
		if (nmiss != null) {
			oldMissions.Add(new MissionProgress(nmiss));
		}
	}

	public static MetaMission FindNewDailyMission(List<MissionProgress> oldMissions, int lastOpenMapNo) {
		// A list may hold at most one long and one medium mission; this check places no limit on
		// short ones.
		bool hasLong = false, hasMed = false;
		for (int i = 0; i < oldMissions.Count; i++) {
			MetaMission m = oldMissions[i].mission;
			if (m.length == Length.l) {
				hasLong = true;
			}
			if (m.length == Length.m) {
				hasMed = true;
			}
		}
		// Shuffling makes the first qualifying mission random, but it also reorders dailyMissions
		// for every other reader.
		PUtils.Shuffle(dailyMissions);
        int elitesUnlocked = NanoBotModel.UnlockedElites();
        for (int i = 0; i < dailyMissions.Length; i++) {
			MetaMission n = dailyMissions[i];
			if (n.unlockMapNo > lastOpenMapNo)
				continue;
			if (hasLong && n.length == Length.l)
				continue;
			if (hasMed && n.length == Length.m)
				continue;
			// Entries whose map number is 0 are never offered.
			if (n.unlockMapNo == 0)
				continue;

			// pvp
			if (n.mtype == Type.winPvp && elitesUnlocked < 3)
				continue;

			// warp
			if (n.mtype == Type.gainWarpStars && elitesUnlocked < 2)
				continue;

			// For win-with-hero, a random leveled bot not already in a win-with-hero mission is
			// tried up to 100 times. The chosen model is written onto the shared static mission
			// object, so a mission already open is not drawn again.
			bool isNew = true;
			if (n.mtype == Type.winWithHero) {
				if (elitesUnlocked < 3 || oldMissions.Exists(p => p.mission == n))
					continue;

				for (int k = 0; k < 100; k++) {
					// Only models with a level above 0 are accepted. If all 100 tries fail, isNew
					// ends false and the entry is skipped.
					NanoBotModel rndBotModel = NanoBotModel.models[PUtils.Rnd(NanoBotModel.FIRST_BASIC+1, NanoBotModel.models.Length - 1)];
					isNew = false;
					if (rndBotModel.level > 0) {
						isNew = true;
						for (int j = 0; j < oldMissions.Count; j++) {
							MetaMission m = oldMissions[j].mission;
							if (m.mtype == Type.winWithHero && m.botModel == rndBotModel) {
								isNew = false;
								break;
							}
						}
						//did not find it in missions, so it's new, so give it random non boss mission
						if (isNew) {
							n.botModel = rndBotModel;
							break;
						}
					}
				}
			} else {
				// For every other type, any mission of the same type already in the list blocks
				// the entry.
				for (int j = 0; j < oldMissions.Count; j++) {
					MetaMission m = oldMissions[j].mission;
					//only one of those
					if (m.mtype == n.mtype) {
						isNew = false;
						break;
					}
				}
			}
			
			if (isNew) {
				return n;
			}
		}
		return null;
	}
	#endregion
}
