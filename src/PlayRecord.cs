/*
 * Holds what is recorded about one play of a level map: world and map identity, mode and entry
 * page, a copy of the active items with the hack used, power level, time, damage, stars and how
 * the play ended. Init fills it from the world, map and player data and resets time, damage taken,
 * stars, end reason, won and farmed. The static strings are the values used for its mode, entry
 * and result fields.
 */
using UnityEngine;

public class PlayRecord
{
	public static readonly string RESULT_WON = "won";
	public static readonly string RESULT_FAIL = "fail";
	public static readonly string RESULT_ABORT = "abort";
	public static readonly string RESULT_CHEATED = "cheated";
	public static readonly string RESULT_ONGOING = "playing";
	public static readonly string RESULT_FARMED = "farmed";
	public static readonly string MODE_NORMAL = "normal";
	public static readonly string MODE_WARP = "warp";
	public static readonly string MODE_PVP = "pvp";
	public static readonly string ENTRY_STARMAP = "starmap";
	public static readonly string ENTRY_INVENTORY = "craft";
	public static readonly string ENTRY_WARP = "warp";
	public static readonly string ENTRY_ATTACK = "attack";
	public static readonly string ENTRY_REVENGE = "revenge";

	public readonly int version = 68; // important: bump up conditionally to minimumVersion for every sensitive change in game logic

	public NanoWorld world;
	public NanoLevelMap lmap;
	public string gameMode;

	public string entryPage;
	public string worldId;
	public string mapId;
	public int worldNo;
	public int mapNo;
	public string endReason;
	public int lastOpenMapNo;
	public bool won;
	public int tenthsOfSecondsPlayed; // to be considered together with turns
	public int homeDamageTaken;
	public int homeHealthLeft;
	public int stars;
	public int oldBestStars;
	public ItemsInUse itemsInUse;
	public bool farmed;
	public int powerLevel;

	public PlayRecord()
	{
		// itemsInUse exists from construction so that Init can copy the player's active items into
		// it.
		itemsInUse = new ItemsInUse(null);
	}

	public void Init(NanoWorld world, NanoLevelMap lmap, NanoPlayerData pdata, int hackUsed)
	{
		this.world = world;
		this.lmap = lmap;
		worldId = world.worldId;
		mapId = lmap.mapId;
		mapNo = lmap.no;
		worldNo = world.no;
		itemsInUse.Copy (pdata.activeItems);
		// Set after Copy, so the passed hackUsed is the value the record keeps.
		itemsInUse.hack = hackUsed;
		gameMode = MODE_NORMAL;
		entryPage = PlayRecord.ENTRY_STARMAP;
		lastOpenMapNo = pdata.lastOpenMapNo;
		// Must follow the copy, because CalculatePowerLevel reads the heroes from itemsInUse.
		powerLevel = CalculatePowerLevel();
		tenthsOfSecondsPlayed = 0;
		homeDamageTaken = 0;
		stars = 0;
		// The map's stars before this play, kept next to the stars earned.
		oldBestStars = lmap.stars;
		endReason = "unknown";
		won = false;
		farmed = false;
	}

	public bool HadTwoHeroesOfRole (NanoBotModel.HeroRole role)
	{
		NanoBotModel[] heroes = itemsInUse.HeroesAsArray();
		int numSameRole = 0;
		for (int i = 0; i < heroes.Length; i ++) {
			// Level-zero heroes are not counted. For example, two level-3 heroes of one role
			// return true, while one of them plus a level-0 hero of that role returns false.
			if (heroes [i].level > 0 && heroes [i].heroRole == role) {
				numSameRole ++;
			}
		}
		return numSameRole > 1;
	}

	private int CalculatePowerLevel()
	{
		// Starts from the basic model's power and adds every hero's power, with no level filter.
		int power = NanoBotModel.basicModel.PowerLevel();

		NanoBotModel[] heroes = itemsInUse.HeroesAsArray();
		foreach (NanoBotModel h in heroes) {
			power += h.PowerLevel();
		}

		return power;
	}
}
