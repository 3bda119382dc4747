/*
 * Holds data parsed from server JSON and the match state of one side. HackForSale reads a hack
 * offer and its price packages, and NanoOtherPlayer reads another player's profile fields.
 * NanoController keeps one side's bot counters and its single active hack, and turns that hack
 * into multipliers through Config.Map.HackBonus.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public struct HackForSale {
	public int hackPartNo;
	public int requiredLevelToBuy;
	public Package[] packages;
	/// <summary>
	/// Shared scratch list reused by every construction; it is cleared first and copied out with
	/// ToArray, so each offer gets its own array.
	/// </summary>
	private static List<Package> packageBuffer;

	public HackForSale(JSONObject obj) {
		hackPartNo = PUtils.GetInt(obj, "partNo");
		requiredLevelToBuy = PUtils.GetInt(obj, "minLevel");
		JSONArray packs = obj.GetArray("packages");
		if (packageBuffer == null) {
			packageBuffer = new List<Package>();
		}
		packageBuffer.Clear();
		for (int i = 0; i < packs.Length; i++) {
			Package package = new Package(packs[i].Array);
			packageBuffer.Add(package);
		}
		packages = packageBuffer.ToArray();
	}

	public struct Package {
		public int forMe;
		public int forGuild;
		public int cashCost;
		public int tokenCost;

		/// <summary>
		/// Reads four numbers by position. The token cost comes before the cash cost in the array,
		/// unlike the field order.
		/// </summary>
		public Package(JSONArray pack) {
			int i = 0;
			forMe = (int)pack[i++].Number;
			forGuild = (int)pack[i++].Number;
			tokenCost = (int)pack[i++].Number;
			cashCost = (int)pack[i++].Number;
		}
	}
}

public class NanoController {
	public int botCount;	// includes alive + inCorpseEconomy + activeCorpses
	public int spawnBuildingCount;
	public int botsInReserve;		// keeps number of Reserve bots at the back of playerBotList
	public int botsInGroup2;
	public float extraCorpseProduction { get; private set;}
	public Building home;
	public bool isEnemy;
	public bool handicapped;

	// if hack is limited to some kind of a bot, it is always applied at updateSpawns, read by bot.Init()
	public int hackNo;	// local only, -1 if none
	public HackEffect activeHack;
	public int hackLevel;
	
	public NanoController(bool isEnemy) {
		this.isEnemy = isEnemy;
	}
	
	public void InitForGame() {
		extraCorpseProduction = 1f;
		botCount = 0;
		spawnBuildingCount = 0;
		botsInReserve = 0;
		SetHackInUse(NanoPart.emptyHack);
	}
	
	/// <summary>
	/// One number selects both the effect and its level, each derived through NanoPart; InitForGame
	/// passes emptyHack for no hack.
	/// </summary>
	public void SetHackInUse(int hackInUse) {
		hackNo = hackInUse;
		activeHack = NanoPart.EffectAsHack(hackInUse);
		hackLevel = NanoPart.HackLevel(hackInUse);
	}

	public bool HasHack(HackEffect htype) {
		return htype == activeHack;
	}
	
	/// <summary>
	/// When the effect is the active hack, returns 1 plus the level bonus, so a bonus of 0.2 gives
	/// 1.2; HackReducer subtracts the same bonus instead, giving 0.8. Any other effect gives 1.
	/// </summary>
	public float HackMultiplier(HackEffect htype) {
		if (htype == activeHack) {
			return 1f + Config.Map.HackBonus(hackLevel);
		}
		return 1f;
	}

	public float HackReducer(HackEffect htype) {
		if (htype == activeHack) {
			return 1f - Config.Map.HackBonus(hackLevel);
		}
		return 1f;
	}
	
	/// <summary>
	/// Keeps production at 1 or more: 1.2 changed by -0.5 becomes 1.0, not 0.7.
	/// </summary>
	public void changeCorpseProduction(float change) {
		extraCorpseProduction = Mathf.Max(1f, extraCorpseProduction + change);
	}
}

public class NanoOtherPlayer 
{
	public string pid;				// max-size key
	public string alias;			// playername
	public int lastOpenMapNo;
	public int totalStars;
	public int teamLevel;
	public int warpBestResult;
	public int pvpTrophies;
	public int pvpRank;
	public int poolPosition;
	public int poolBracket;
	public int allianceRank;
	public int currentPoints;
	public int lastPoints;
	public int totalPoints;
	public int joinedAt;
	public bool isMe;	// only meaningful for allianceRanks, true if this is the player

	/// <summary>
	/// Reads only identity and progress fields. Ranking, pool, points, joinedAt and isMe stay at
	/// zero or false unless set after construction.
	/// </summary>
	public NanoOtherPlayer(JSONObject obj) {
		pid = obj.GetString("playerId");
		alias = obj.GetString("playerAlias");
		lastOpenMapNo = PUtils.GetInt(obj, "lastOpenMapNo");
		totalStars = PUtils.GetInt(obj, "totalStars");
		teamLevel = PUtils.GetInt(obj, "teamLevel");
		warpBestResult = PUtils.GetInt(obj, "warpBestResult");
		pvpTrophies = PUtils.GetInt(obj, "pvpTrophies");
		pvpRank = PUtils.GetInt(obj, "pvpRank");
	}
}
