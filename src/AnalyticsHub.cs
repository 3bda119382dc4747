/*
 * Turns game events into debug log lines. Each public Track method lays its arguments out as
 * alternating name and value entries and passes them to the private Track, which builds one line
 * and logs it only while NanoMeta.debugLogging is set. The string constants are keys that callers
 * hand in as the source, sink, item or type values; they are logged as their string values, so
 * changing one changes the logged text. No state is kept between calls.
 */
using UnityEngine;
using System.Text;

/// <summary>
/// The game's analytics events. Each Track method writes its event and values to the log (when
/// debug logging is on); no analytics service is attached.
/// </summary>
public static class AnalyticsHub {

	// where cash and tokens come from
	public const string GAIN_ACHIEVEMENT = "gain_achievement";
	public const string GAIN_AD = "gain_ad";
	public const string GAIN_CONVERT_FROM_TOKENS = "gain_convert_from_tokens";
	public const string GAIN_DAILY_CHEST = "gain_daily_chest";
	public const string GAIN_DAILY_MISSION = "gain_daily_mission";
	public const string GAIN_FARM_MAPPLAY = "gain_farm_mapplay";
	public const string GAIN_MIGRATE = "gain_migrate";
	public const string GAIN_MISSION = "gain_mission";
	public const string GAIN_NEW_PLAYER_LEVEL = "gain_new_player_level";
	public const string GAIN_NORMAL_MAPPLAY = "gain_normal_mapplay";
	public const string GAIN_PVP_MAPPLAY = "gain_pvp_mapplay";
	public const string GAIN_PVP_SEASON_END = "gain_pvp_season_end";
	public const string GAIN_RECYCLE = "gain_recycle";
	public const string GAIN_SHOPPED = "gain_shopped";
	public const string GAIN_TRADER = "gain_trader";
	public const string GAIN_UNLOCK_WORLD = "gain_unlock_world";
	public const string GAIN_WARP_REWARD = "gain_warp_reward";

	// where cash and tokens go
	public const string SINK_CRAFT = "sink_craft";
	public const string SINK_CREATE_GUILD = "sink_create_guild";
	public const string SINK_GUILD_HACKS = "sink_guild_hacks";
	public const string SINK_MISSING_CASH_CRAFT = "sink_missing_cash_craft";
	public const string SINK_MISSING_CASH_HACKS = "sink_missing_cash_hacks";
	public const string SINK_MISSING_CASH_MISSION = "sink_missing_cash_mission";
	public const string SINK_MISSING_CASH_SKIP = "sink_missing_cash_skip";
	public const string SINK_MISSING_CASH_TRADER = "sink_missing_cash_trader";
	public const string SINK_MORE_DEPLOYS = "sink_more_deploys";
	public const string SINK_MORE_PVP_ENERGY = "sink_more_pvp_energy";
	public const string SINK_MORE_SHOTS = "sink_more_shots";
	public const string SINK_NUKE = "sink_nuke";
	public const string SINK_RECREATE_MISSION = "sink_recreate_mission";
	public const string SINK_SHOP = "sink_shop";
	public const string SINK_SHOP_REFRESH = "sink_shop_refresh";
	public const string SINK_SKIP_MISSION_TIMER = "sink_skip_mission_timer";
	public const string SINK_SKIP_TARGET = "sink_skip_target";
	public const string SINK_START_MISSION = "sink_start_mission";
	public const string SINK_WARP_REFRESH = "sink_warp_refresh";

	// what the trader sold
	public const string SHOP_AI = "shop_ai";
	public const string SHOP_BOT_GEAR = "shop_bot_gear";
	public const string SHOP_BOT_PIECE = "shop_bot_piece";
	public const string SHOP_DROP = "shop_drop";
	public const string SHOP_GEAR = "shop_gear";
	public const string SHOP_METAL = "shop_metal";
	public const string SHOP_VIDEO_AD = "shop_video_ad";

	public const string EVENT_CLAIM_ACHIEVEMENT = "event_claim_achievement";
	public const string EVENT_CLAIM_MISSION = "event_claim_mission";
	public const string EVENT_DISCARD_MISSION = "event_discard_mission";
	public const string EVENT_FARM = "event_farm";

	public const string UNLOCK_TYPE_MAP = "unlock_type_map";
	public const string UNLOCK_TYPE_PROGRESS = "unlock_type_progress";
	public const string UNLOCK_TYPE_WORLD = "unlock_type_world";
	public const string UNLOCK_TYPE_XP = "unlock_type_xp";

	/// <summary>
	/// Logs "Analytics event: name1=value1 name2=value2 ..." from name and value pairs.
	/// </summary>
	static void Track(string eventName, params object[] namesAndValues) {
		// The flag is tested before anything is built, so with logging off a call costs only its
		// argument array.
		if (!NanoMeta.debugLogging) {
			return;
		}
		// Worked example: Track("equip", "part", 3) starts with "Analytics equip:" and the loop
		// adds " part=3", giving "Analytics equip: part=3".
		StringBuilder sb = new StringBuilder("Analytics ").Append(eventName).Append(':');
		// Steps two entries at a time. The i + 1 test drops a trailing name that has no value:
		// three entries log only the first pair, and an empty array logs just the header.
		for (int i = 0; i + 1 < namesAndValues.Length; i += 2) {
			// StringBuilder.Append of a null object appends nothing, so a null value shows as
			// "name=" with nothing after it; bools print as True or False.
			sb.Append(' ').Append(namesAndValues[i]).Append('=').Append(namesAndValues[i + 1]);
		}
		Debug.Log(sb.ToString());
	}

	/// <summary>
	/// This only writes a log line when debug logging is on; it sets nothing up and keeps no state.
	/// </summary>
	public static void InitAdjustRetentionEvents() {
		if (NanoMeta.debugLogging) Debug.Log("Analytics retention events initialized");
	}

	public static void TrackUnlockEvent(string unlockType, string id, int level) {
		Track("unlock", "type", unlockType, "id", id, "level", level);
	}

	public static void TrackCashUse(string sink, int cost, bool usedTokensForCash = false) {
		// usedTokensForCash defaults to false, so callers that omit it log
		// usedTokensForCash=False.
		Track("cash_use", "sink", sink, "cost", cost, "usedTokensForCash", usedTokensForCash);
	}

	public static void TrackCashGain(string analyticsKey, int cash) {
		Track("cash_gain", "source", analyticsKey, "cash", cash);
	}

	public static void TrackTokenUse(string sink, int tokensUsed, bool hadBoughtTokens) {
		Track("token_use", "sink", sink, "tokens", tokensUsed, "hadBoughtTokens", hadBoughtTokens);
	}

	public static void TrackTokenGain(string analyticsKey, int tokensGained) {
		Track("token_gain", "source", analyticsKey, "tokens", tokensGained);
	}

	public static void TrackMetaEvent(string eventName, string value) {
		Track("meta", "event", eventName, "value", value);
	}

	public static void TrackPurchase(ProductDefinition pd) {
		// pd must not be null, since its four fields are read before Track checks the logging
		// flag.
		Track("purchase", "product", pd.productId, "tokens", pd.tokens, "price", pd.localPrice, "currency", pd.localCurrencyCode);
	}

	public static void TrackTraderPurchase(string category, int gearLevel, bool discounted, bool costAsTokens) {
		// category is logged under the name "item" and gearLevel under "meta", so the log names
		// differ from the parameter names.
		Track("trader_purchase", "item", category, "meta", gearLevel, "discounted", discounted, "costAsTokens", costAsTokens);
	}

	public static void TrackBuyHacks(HackForSale sale, HackForSale.Package package, int level) {
		// sale and package must both be non-null. level is logged as allianceLevel.
		Track("buy_hacks", "hack", sale.hackPartNo, "forMe", package.forMe, "forGuild", package.forGuild,
			"cashCost", package.cashCost, "tokenCost", package.tokenCost, "allianceLevel", level);
	}

	public static void TrackEquip(int partNo, int btype, int level) {
		Track("equip", "part", partNo, "bot", btype, "level", level);
	}

	public static void TrackRecycle(int partNo, bool shouldConfirmRecycle, int inventoryCount) {
		// shouldConfirmRecycle is logged under the name "confirmed".
		Track("recycle", "part", partNo, "confirmed", shouldConfirmRecycle, "inventoryCount", inventoryCount);
	}

	public static void TrackSkillUpgrade(int btype, int skillIndex, int skillLevel) {
		Track("skill_upgrade", "bot", btype, "skill", skillIndex, "level", skillLevel);
	}

	public static void TrackMissionStart(TitanMission mission) {
		// mission is dereferenced for level, duration and cost even when logging is off, so it
		// must not be null.
		Track("mission_start", "level", mission.level, "duration", mission.duration, "cost", mission.cost);
	}

	public static void TrackMissionRewards(LootChest lootChest, int gearLevel) {
		// lootChest must be non-null; its level and planetNo are logged beside the gearLevel
		// passed in.
		Track("mission_rewards", "chestLevel", lootChest.level, "planet", lootChest.planetNo, "gearLevel", gearLevel);
	}

	public static void TrackWarpEnd(int warpMapsWonThisTime, int warpShardsGained, int warpCurrentMapNo, int warpLives, int elitesUsable) {
		Track("warp_end", "mapsWon", warpMapsWonThisTime, "shards", warpShardsGained, "map", warpCurrentMapNo,
			"lives", warpLives, "elitesUsable", elitesUsable);
	}

	public static void TrackReplayWatch(MultiplayerHistoryMatch match) {
		// match must not be null; matchId and replayId are logged as they are.
		Track("replay_watch", "match", match.matchId, "replay", match.replayId);
	}

	public static void TrackSaveDefense(PlayerDefense ownDefense, bool inPool) {
		// ownDefense must be non-null. A defense with no lmap passes null, so the line reads
		// "map=" with nothing after it.
		Track("save_defense", "map", ownDefense.lmap != null ? ownDefense.lmap.mapId : null, "hack", ownDefense.hackNo, "inPool", inPool);
	}
}
