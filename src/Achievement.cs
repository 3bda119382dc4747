/*
 * Tracks a fixed static table of achievements, each counting integer progress toward a target,
 * with -1 marking one whose reward was claimed. InitByStarmap fills in targets derived from the
 * world map, and UpdateProgressByPlayer and SetProgress restore progress from saved player data.
 * During play, the gameplay hooks (StartAttack, HomeTakesDamage, the kill and purchase callbacks,
 * AttackOver, WarpShardsGained) advance or reset progress and push changes to CloudHub for
 * platform reporting. Claim turns a fulfilled entry into tokens, and MedalsValue folds the best
 * claimed reward of each group into one decimal-packed number.
 */
using UnityEngine;

public class Achievement {
	
	public enum Group {
		starmap,warp,pvp,grind
	}
	/// <summary>
	/// Group order matters: MedalsValue loops gr 0 to 3 against the cast integer, so starmap fills
	/// the units digit and grind the thousands digit.
	/// </summary>
	Group group;
	
	/// <summary>
	/// A lost PvP battle resets pvpWinStreak entries to zero in AttackOver, while total entries
	/// keep accumulating.
	/// </summary>
	public enum TargetType {
		total,pvpWinStreak
	}

	public enum Task {
		none,
		
		crush_enemy_bots,
		killed_bots,
		kill_enemy_titans,
		
		buy_from_merchant,
		
		full_stars,
		reach_end,
		
		gain_warp_shards,
		warp_no_losses_until_last,
		
		pvp_win_streak,
		pvp_ripper_tagteam,
		pvp_forge_tagteam,
		pvp_no_damage
	};
	Task task;
	
	public int id { get; private set; }
	public string stringId { get; private set; }
	public string androidId { get; private set; }
	public TargetType targetType { get; private set; }
	public int target { get; private set; }
	public int tokenReward { get; private set; }
	/// <summary>
	/// Public and written directly by the static hooks; a negative value means claimed, and Claim
	/// stores -1.
	/// </summary>
	public int progress;
	/// <summary>
	/// Targets of 0 here are filled in later by SetStarmapTargets, and the last two constructor
	/// arguments give an inclusive world range for full_stars entries. Ids must be unique because
	/// SetProgress stops at the first match.
	/// </summary>
	static public Achievement[] achievements = {
		new Achievement(116, "a.reach_end", "YOUR_ACHIEVEMENT_ID_01", Group.starmap, Task.reach_end, TargetType.total, 0, Config.MetaBalance.moderateAchievementReward),
		new Achievement(111, "a.full_stars_1_2", "YOUR_ACHIEVEMENT_ID_02", Group.starmap, Task.full_stars, TargetType.total, 0, Config.MetaBalance.easyAchievementReward, 1, 2),
		new Achievement(112, "a.full_stars_1_4", "YOUR_ACHIEVEMENT_ID_03", Group.starmap, Task.full_stars, TargetType.total, 0, Config.MetaBalance.moderateAchievementReward, 1, 4),
		new Achievement(113, "a.full_stars_1_6", "YOUR_ACHIEVEMENT_ID_04", Group.starmap, Task.full_stars, TargetType.total, 0, Config.MetaBalance.hardAchievementReward, 1, 6),
		new Achievement(114, "a.full_stars_1_8", "YOUR_ACHIEVEMENT_ID_05", Group.starmap, Task.full_stars, TargetType.total, 0, Config.MetaBalance.extremeAchievementReward, 1, 8),
		
		new Achievement(105, "a.gain_warp_shards_easy", "YOUR_ACHIEVEMENT_ID_06", Group.warp, Task.gain_warp_shards, TargetType.total, 50, Config.MetaBalance.easyAchievementReward),
		new Achievement(100, "a.gain_warp_shards_mod", "YOUR_ACHIEVEMENT_ID_07", Group.warp, Task.gain_warp_shards, TargetType.total, 100, Config.MetaBalance.moderateAchievementReward),
		new Achievement(101, "a.gain_warp_shards_hard", "YOUR_ACHIEVEMENT_ID_08", Group.warp, Task.gain_warp_shards, TargetType.total, 200, Config.MetaBalance.hardAchievementReward),
		new Achievement(104, "a.gain_warp_shards_extreme", "YOUR_ACHIEVEMENT_ID_09", Group.warp, Task.gain_warp_shards, TargetType.total, 500, Config.MetaBalance.extremeAchievementReward),
		new Achievement(107, "a.warp_no_losses_until_last", "YOUR_ACHIEVEMENT_ID_10", Group.warp, Task.warp_no_losses_until_last, TargetType.total, 0, Config.MetaBalance.moderateAchievementReward, 0, 0),

		new Achievement(121, "a.pvp_win_streak_easy", "YOUR_ACHIEVEMENT_ID_11", Group.pvp, Task.pvp_win_streak, TargetType.pvpWinStreak, 2, Config.MetaBalance.easyAchievementReward),
		new Achievement(122, "a.pvp_win_streak_mod", "YOUR_ACHIEVEMENT_ID_12", Group.pvp, Task.pvp_win_streak, TargetType.pvpWinStreak, 5, Config.MetaBalance.moderateAchievementReward),
		new Achievement(124, "a.pvp_win_streak_extreme", "YOUR_ACHIEVEMENT_ID_13", Group.pvp, Task.pvp_win_streak, TargetType.pvpWinStreak, 10, Config.MetaBalance.extremeAchievementReward),
		new Achievement(125, "a.pvp_ripper_tagteam", "YOUR_ACHIEVEMENT_ID_14", Group.pvp, Task.pvp_ripper_tagteam, TargetType.pvpWinStreak, 3, Config.MetaBalance.moderateAchievementReward),
		new Achievement(126, "a.pvp_forge_tagteam", "YOUR_ACHIEVEMENT_ID_15", Group.pvp, Task.pvp_forge_tagteam, TargetType.pvpWinStreak, 3, Config.MetaBalance.hardAchievementReward),
		new Achievement(128, "a.pvp_no_damage", "YOUR_ACHIEVEMENT_ID_16", Group.pvp, Task.pvp_no_damage, TargetType.pvpWinStreak, 2, Config.MetaBalance.moderateAchievementReward),
		
		new Achievement(80, "a.buy_total", "YOUR_ACHIEVEMENT_ID_17", Group.grind, Task.buy_from_merchant, TargetType.total, 100, Config.MetaBalance.easyAchievementReward),
		new Achievement(11, "a.crush_enemy_bots_total", "YOUR_ACHIEVEMENT_ID_18", Group.grind, Task.crush_enemy_bots, TargetType.total, 1000, Config.MetaBalance.moderateAchievementReward),
		new Achievement(18, "a.kill_enemy_titans_total", "YOUR_ACHIEVEMENT_ID_19", Group.grind, Task.kill_enemy_titans, TargetType.total, 1000, Config.MetaBalance.hardAchievementReward),
		new Achievement(20, "a.killed_bots_total", "YOUR_ACHIEVEMENT_ID_20", Group.grind, Task.killed_bots, TargetType.total, 1000000, Config.MetaBalance.extremeAchievementReward)
	};

	/// <summary>
	/// Inclusive world index range for star counting; SetStarmapTargets treats minWorldNo 0 as no
	/// range.
	/// </summary>
	int minWorldNo, maxWorldNo;
	/// <summary>
	/// StartAttack sets this true for every entry and HomeTakesDamage clears it for pvp_no_damage.
	/// AttackOver skips entries where it is false, and it starts false until the first StartAttack.
	/// </summary>
	bool stillValid;

	protected Achievement(int id, string stringId, string androidId, Group group, Task action, TargetType ttype, int target, int tokenReward, int minWorldNo = 0, int maxWorldNo = 0) {
		this.id = id;
		this.stringId = stringId;
		this.androidId = androidId;
		this.group = group;
		this.task = action;
		this.targetType = ttype;
		this.tokenReward = tokenReward;
		this.target = target;
		this.progress = 0;
		this.minWorldNo = minWorldNo;
		this.maxWorldNo = maxWorldNo;
	}

	/// <summary>
	/// Reads loaded world data, so NanoWorld must be populated first. A ranged full_stars entry
	/// needs three stars per map: worlds 1 to 2 with 10 maps each give 20 maps and a target of 60.
	/// Unranged entries with target 0 take the last map number, and reach_end adds one to it. Other
	/// tasks keep their table target.
	/// </summary>
	void SetStarmapTargets() {
		if (minWorldNo > 0) {
			int totalMaps = 0;
			for (int i = minWorldNo; i <= maxWorldNo; i++) {
				totalMaps += NanoWorld.worlds[i].maps.Count;
			}
			
			switch (task) {
			case Task.full_stars: target = totalMaps*3; break;
			}
		} else if (target == 0) {
			switch (task) {
			case Task.warp_no_losses_until_last: target = NanoWorld.lastMapNo; break;
			case Task.reach_end: target = NanoWorld.lastMapNo+1; break;
			}
		
		}
	}

	/// <summary>
	/// Recomputes full_stars progress from scratch as the summed star count of its worlds, so
	/// repeated calls give the same value. Claimed entries are skipped to keep their -1.
	/// </summary>
	void UpdateStarTargets() {
		if (task == Task.full_stars && !Claimed()) {
			progress = 0;
			for (int i = minWorldNo; i <= maxWorldNo; i++) {
				progress += NanoWorld.worlds[i].totalStars;
			}
		}
	}

	public string TitleName()
	{
		return LS.Get(stringId);
	}
	
	/// <summary>
	/// The localized description is keyed by stringId plus ".desc" and receives the target as its
	/// format argument.
	/// </summary>
	public string Description() {
		return LS.Format(stringId+".desc", target);
	}

	public bool Claimed() {
		return progress < 0;
	}
	public bool Fulfilled() {
		return progress >= target;
	}
	public bool CanProgress() {
		return !Claimed() && !Fulfilled();
	}
	/// <summary>
	/// Claimed or fulfilled entries show full, and a target of 0 otherwise gives 0 to avoid
	/// dividing by zero. Example: progress 25 of target 100 gives 0.25.
	/// </summary>
	public float FillPercent() {
		if (Fulfilled() || Claimed())
			return 1;
		if (target == 0)
			return 0f;
		return (float)progress / (float)target;
	}
	
	/// <summary>
	/// Only fulfilled entries pay out. Setting progress to -1 afterwards makes Claimed true and
	/// Fulfilled false for any non-negative target, so a second call awards nothing.
	/// </summary>
	public void Claim(NanoPlayerData pdata) {
		if (Fulfilled()) {
			pdata.AwardTokens(tokenReward, AnalyticsHub.GAIN_ACHIEVEMENT);
			AnalyticsHub.TrackMetaEvent(AnalyticsHub.EVENT_CLAIM_ACHIEVEMENT, id.ToString());
			progress = -1;
		}
	}

	/// <summary>
	/// For each group, takes the largest tokenReward among claimed entries (0 if none), converts it
	/// with RewardToMedalRank and adds it times 1, 10, 100 or 1000. Example: a starmap rank of 2
	/// and a pvp rank of 3, with the other groups at 0, give 2 + 3*100 = 302.
	/// </summary>
	public static int MedalsValue() {
		int medals = 0;
		int factor = 1;
		for (int gr = 0; gr < 4; gr++) { // Once per achievement group.
			int max = 0;
			for (int i = 0; i < achievements.Length; i++) {
				Achievement a = achievements[i];
				if ((int)a.group == gr && a.Claimed()) {
					if (a.tokenReward > max) {
						max = a.tokenReward;
					}
				}
			}
			medals += Config.MetaBalance.RewardToMedalRank(max) * factor;
			factor *= 10;
		}
		if (NanoMeta.debugLogging) {
			Debug.Log("Current medal: "+medals);
		}
		return medals;
	}

	/// <summary>
	/// Call once world data is loaded and before progress is compared with targets.
	/// </summary>
	public static void InitByStarmap() {
		for (int i = 0; i < achievements.Length; i++) {
			achievements[i].SetStarmapTargets();
		}
	}

	/// <summary>
	/// Reapplies values derived from saved player data to unclaimed entries: star totals,
	/// lastOpenMapNo for reach_end and warpBestResult for gain_warp_shards. These overwrite
	/// progress rather than taking a maximum.
	/// </summary>
	public static void UpdateProgressByPlayer(NanoPlayerData pdata) {
		for (int i = 0; i < achievements.Length; i++) {
			Achievement a = achievements[i];
			if (!a.Claimed()) {
				a.UpdateStarTargets();
				switch (a.task) {
				case Task.reach_end: a.progress = pdata.lastOpenMapNo; break;
				case Task.gain_warp_shards: a.progress = pdata.warpBestResult; break;
				}
			}
		}
	}
	
	/// <summary>
	/// Sends only entries that are claimed or have some progress; CloudHub drops the call unless
	/// signed in.
	/// </summary>
	public static void ReportAll() {
		for (int i = 0; i < achievements.Length; i++) {
			Achievement a = achievements[i];
			if (a.Claimed() || a.progress>0)
				CloudHub.instance.ReportAchievement(a);
		}
	}
	
	/// <summary>
	/// Claimed entries hold -1, below every non-negative target, so Fulfilled alone leaves them out
	/// of this count.
	/// </summary>
	public static int FulfilledButNotClaimed() {
		int count = 0;
		for (int i = 0; i < achievements.Length; i++) {
			Achievement a = achievements[i];
			if (a.Fulfilled())
				count++;
		}
		return count;
	}
	
	public static int TotalClaimed() {
		int count = 0;
		for (int i = 0; i < achievements.Length; i++) {
			Achievement a = achievements[i];
			if (a.Claimed()) {
				count++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Also clears claimed markers, since each -1 becomes 0.
	/// </summary>
	public static void ResetProgress() {
		for (int i = 0; i < achievements.Length; i++) {
			Achievement a = achievements[i];
			a.progress = 0;
		}
	}

	/// <summary>
	/// Sets the first entry with this id, and passing -1 marks it claimed. Unknown ids change
	/// nothing.
	/// </summary>
	public static void SetProgress(int id, int progress) {
		for (int i = 0; i < achievements.Length; i++) {
			Achievement a = achievements[i];
			if (a.id==id) {
				a.progress = progress;
				break;
			}
		}
	}

	/// <summary>
	/// The pvp flag is not read; every entry is re-armed for the coming battle.
	/// </summary>
	public static void StartAttack(bool pvp) {
		for (int i = 0; i < achievements.Length; i++) {
			Achievement a = achievements[i];
			a.stillValid = true;
		}
	}
	
	/// <summary>
	/// Increments every unfinished entry of this task. Merchant purchases are reported on each
	/// step, the other counters only once fulfilled. AttackOver reports kill counters again at
	/// battle end.
	/// </summary>
	static void ProgressByAction(Task action) {
		for (int i = 0; i < achievements.Length; i++) {
			Achievement a = achievements[i];
			if (a.task == action && a.CanProgress()) {
				a.progress++;
				if (a.task == Task.buy_from_merchant || a.Fulfilled()) {
					CloudHub.instance.ReportAchievement(a);
				}
			}
		}
	}
	
	/// <summary>
	/// Every bot death counts, on either side; isEnemy is not read here.
	/// </summary>
	public static void BotKilled(bool isEnemy) {
		ProgressByAction(Task.killed_bots);
	}
	
	public static void HeroKilled(bool isEnemy, int turnsAlive) {
		if (isEnemy)
			ProgressByAction(Task.kill_enemy_titans);
	}
	
	public static void BotCrushed(bool isEnemy) {
		if (isEnemy)
			ProgressByAction(Task.crush_enemy_bots);
	}
	
	/// <summary>
	/// Disqualifies pvp_no_damage for the rest of this battle and, unless it is claimed or
	/// fulfilled, resets its streak to 0.
	/// </summary>
	public static void HomeTakesDamage() {
		for (int i = 0; i < achievements.Length; i++) {
			Achievement a = achievements[i];
			if (a.task == Task.pvp_no_damage) {
				a.stillValid = false;
				if (a.CanProgress())
					a.progress = 0;
			}
		}
	}
	
	/// <summary>
	/// Settles per-battle achievements after StartAttack, skipping entries that are finished or
	/// disqualified. A PvP loss zeroes every pvpWinStreak entry, and a tag-team entry also resets
	/// when the win lacked two heroes of its role. Other wins advance streaks, recompute stars, or
	/// raise map and warp records.
	/// </summary>
	public static void AttackOver(PlayRecord record, NanoPlayerData pdata) {
		bool pvp = record.gameMode == PlayRecord.MODE_PVP;
		bool warp = record.gameMode == PlayRecord.MODE_WARP;
		bool normal = record.gameMode == PlayRecord.MODE_NORMAL;

		for (int i = 0; i < achievements.Length; i++) {
			Achievement a = achievements[i];
			if (!a.CanProgress() || !a.stillValid)
				continue;
			
			// The tag-team and no-damage entries reset here as well, because all three share the
			// pvpWinStreak target type.
			if (pvp && a.targetType==TargetType.pvpWinStreak && !record.won) {
				a.progress = 0;
			} else if (pvp && a.task == Task.pvp_ripper_tagteam) {
				bool ripperTagTeam = record.HadTwoHeroesOfRole(NanoBotModel.HeroRole.ripper);
				if (record.won && ripperTagTeam) {
					a.progress++;
					CloudHub.instance.ReportAchievement(a);
				} else
					a.progress = 0;
			} else if (pvp && a.task == Task.pvp_forge_tagteam) {
				bool forgeTagTeam = record.HadTwoHeroesOfRole(NanoBotModel.HeroRole.forge);
				if (record.won && forgeTagTeam) {
					a.progress++;
					CloudHub.instance.ReportAchievement(a);
				} else
					a.progress = 0;
			} else if (record.won) {
				if (pvp && a.task == Task.pvp_no_damage) {
					a.progress++;
					CloudHub.instance.ReportAchievement(a);
				} else if (pvp && a.task == Task.pvp_win_streak) {
					a.progress++;
					CloudHub.instance.ReportAchievement(a);
				} else if (normal && a.task == Task.full_stars) {
					a.UpdateStarTargets();
				} else if (normal && a.task == Task.reach_end) {
					// Only moves forward, so replaying an earlier map never lowers progress.
					if (pdata.lastOpenMapNo > a.progress) {
						a.progress = pdata.lastOpenMapNo;
						CloudHub.instance.ReportAchievement(a);
					}
				} else if (warp && a.task == Task.warp_no_losses_until_last && pdata.warpLives == Config.MetaBalance.warpMaxLives && pdata.warpCurrentMapNo > a.progress) {
					a.progress = pdata.warpCurrentMapNo;
					CloudHub.instance.ReportAchievement(a);
				}
			}
			// Runs on wins and losses alike and reports kill counters accumulated by
			// ProgressByAction during the battle.
			if (a.task == Task.kill_enemy_titans || a.task == Task.crush_enemy_bots || a.task == Task.killed_bots) {
				CloudHub.instance.ReportAchievement(a);
			}
		}
	}
	
	/// <summary>
	/// shardTotal is treated as a running record, so progress is only raised, never lowered.
	/// </summary>
	public static void WarpShardsGained(int shardTotal) {
		for (int i = 0; i < achievements.Length; i++) {
			Achievement a = achievements[i];
			if (!a.CanProgress())
				continue;
			if (a.task == Task.gain_warp_shards && shardTotal > a.progress) {
				a.progress = shardTotal;
				CloudHub.instance.ReportAchievement(a);
			}
		}
	}
	
	public static void MerchantItemBought() {
		ProgressByAction(Task.buy_from_merchant);
	}
}
