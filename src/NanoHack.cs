/*
 * Defines hack powerups and the item base class they share for display text. A static table holds
 * one NanoHack per hack type, each with the map number from which it may appear and a base value
 * that grows per level. The first two entries stand for no hack and a locked slot, and the next
 * three are enemy-only. Levels are stored on these shared instances, so the table also carries the
 * player's hack progress. NanoItem turns one string id into the name, description and info lookups
 * through LS.
 */
using UnityEngine;

// powerups that affect only the player, not the enemy
public class NanoHack : NanoItem {
	/// <summary>
	/// The numeric values matter because PlayerUsable and IsReal compare by them. Player hacks must
	/// sit between locked and SINGLE_PLAYER_ENEMY_ONLY (49), and enemy-only hacks above it.
	/// </summary>
	public enum Type {
		none,
		locked,
		improved_atk_near_home = 8, 	// if closer to home than enemy is to home, some additional damage
		less_bot_damage_from_acid = 9,
		improved_speed = 10, 
		improved_destroy_spawns = 11, 
		improved_corpse_recycle = 12,
		improved_core_scrap = 13,
		improved_corpse_drag_speed = 14, 
		add_initial_scrap = 16,
		improved_initial_spawn_body = 17, 
		improved_passive_spawn = 18,
		less_bot_damage_from_turrets = 21, // non-turret-enemies
		improved_destroy_breakable = 22, 
		improved_atk_if_outnumbered = 23,
		improved_atk_when_away = 24, 
		improved_elite_killing = 28,
		SINGLE_PLAYER_ENEMY_ONLY = 49,
		reduced_basic_spd = 53,
		enemy_bot_level = 54,
		enemy_negative_level = 55,
	};
	public Type htype;

	private int value;
	private int valueAddPerLevel;
	public bool reserved;
	
	private static float[] weighted = null;

	public NanoHack(Type htype, string screenId) {
		itype = ItemType.hack;
		this.htype = htype;
		SetDummyName(screenId);
		value = 0;
		valueAddPerLevel = 0;
		minMapNoToAppear = 0;
	}

	public NanoHack(Type htype, string screenId, int minMapNo, int value, int valueAddPerLevel = 0) {
		itype = ItemType.hack;
		this.htype = htype;
		SetNames(screenId);
		this.value = value;
		this.valueAddPerLevel = valueAddPerLevel;
		minMapNoToAppear = minMapNo;
	}

	public static readonly int squaredHomeDefenderRange = 11 * 11;
	public static readonly int squaredCrusaderRange = 11 * 11;

	/// <summary>
	/// Entries 0 and 1 must stay none and locked, because none and locked below index the table by
	/// enum value. The arguments after the id are first map, base value and per-level increase.
	/// </summary>
	public static NanoHack[] hacks = {
		new NanoHack(Type.none, "core.generic.unknown"),
		new NanoHack(Type.locked, "core.generic.locked"),
		new NanoHack(Type.enemy_bot_level, "core.hack.enemy_bot_level", 0, 1, 10),
		new NanoHack(Type.enemy_negative_level, "core.hack.enemy_negative_level", 0, 25), 
		new NanoHack(Type.reduced_basic_spd, "core.hack.reduced_basic_spd", 0, 25), 
		new NanoHack(Type.improved_atk_when_away, "core.hack.improved_atk_when_away", 6, 10, 2),
		new NanoHack(Type.improved_atk_near_home, "core.hack.improved_atk_near_home", 6, 10, 2),
		new NanoHack(Type.improved_speed, "core.hack.improved_speed", 6, 20, 2),  
		new NanoHack(Type.improved_initial_spawn_body, "core.hack.improved_initial_spawn_body", 10, 50, 5),
		new NanoHack(Type.improved_corpse_recycle, "core.hack.improved_corpse_recycle", 10, 20, 2),  
		new NanoHack(Type.improved_corpse_drag_speed, "core.hack.improved_corpse_drag_speed", 10, 50, 5),  
		new NanoHack(Type.add_initial_scrap, "core.hack.add_initial_scrap", 15, 40, 4),  
		new NanoHack(Type.improved_core_scrap, "core.hack.improved_core_scrap", 15, 30, 3),  
		new NanoHack(Type.improved_destroy_spawns, "core.hack.improved_destroy_spawns", 20, 30, 3),  
		new NanoHack(Type.improved_passive_spawn, "core.hack.improved_passive_spawn", 20, 50, 5),  
		new NanoHack(Type.improved_atk_if_outnumbered, "core.hack.improved_atk_if_outnumbered", 25, 20, 2),
		new NanoHack(Type.less_bot_damage_from_turrets, "core.hack.less_bot_damage_from_turrets", 25, 30, 4),
		new NanoHack(Type.improved_destroy_breakable, "core.hack.improved_destroy_breakable", 30, 50, 5), 
		new NanoHack(Type.improved_elite_killing, "core.hack.improved_elite_killing", 35, 20, 3),
		new NanoHack(Type.less_bot_damage_from_acid, "core.hack.less_bot_damage_from_acid", 40, 30, 3), 
	};
	
	public static NanoHack none = hacks[(int)Type.none];
	public static NanoHack locked = hacks[(int)Type.locked];

	/// <summary>
	/// Index of the first player-usable entry; with 20 entries, maxHacks is 15.
	/// </summary>
	public static readonly int FIRST_BASIC = 5;
	public static readonly int maxHacks = hacks.Length - FIRST_BASIC;
	
	public override string Description(int atLevel) {
		// string.Format doesn't work with string tables unless they have number arg
		return LS.Format(descriptionId, ValueOnLevel(atLevel, false));
	}

	/// <summary>
	/// True for every hack beyond locked, including the enemy-only ones.
	/// </summary>
	public override bool IsReal() {
		return htype > Type.locked;
	}

	public bool Handicap() {
		return htype == Type.enemy_negative_level || htype == Type.reduced_basic_spd;
	}

	/// <summary>
	/// A level of 0 or more means the hack is owned, which gives weight 0. Otherwise hacks that
	/// appear from later maps weigh less: one from map 10 in a chest from map 15 weighs 1 + 5 = 6.
	/// </summary>
	private float WeightInChest(int chestLastMapNo) {
		if (level >= 0 || reserved || !PlayerUsable()) {	// we already have this
			return 0;
		}
		if (minMapNoToAppear > chestLastMapNo) {
			return 0;	// not available
		}
		return 1 + (chestLastMapNo - minMapNoToAppear);
	}
	
	/// <summary>
	/// Turns the percent value into a multiplier: improved_speed (20, +2) at level 3 is 20 + 2*2 =
	/// 24, giving 1.24. Level 0 or below gives 1.
	/// </summary>
	public float EffectByLevel(int onLevel) {
		if (onLevel > 0) {
			return 1f + ValueOnLevel(onLevel, true) / 100f;
		}
		return 1f;
	}

	// lvl is 0 for first (typically only) level, 1 for first upgrade
	public int ValueOnLevel(int lvl, bool defaultToZero) {
		// improved_passive_spawn ignores the table values: it gives 100, 150 and 200 for levels 0
		// to 2, then 300 at level 3 instead of 250.
		if (htype == Type.improved_passive_spawn) {
			if (lvl == 3) {
				return 300;
			}
			return 100 + lvl * 50;
		}
		
		// Below level 1, descriptions show the base value while effects use 0.
		if (lvl < 1) {
			return defaultToZero ? 0 : value;
		}
		return value + (lvl - 1) * valueAddPerLevel;
	}

	public bool PlayerUsable() {
		return htype > Type.locked && htype < Type.SINGLE_PLAYER_ENEMY_ONLY;
	}
	
	/// <summary>
	/// Linear search that returns null for types with no table entry, such as
	/// SINGLE_PLAYER_ENEMY_ONLY.
	/// </summary>
	public static NanoHack Find(Type htype) {
		for (int i = 0; i < hacks.Length; i++) {
			if (hacks[i].htype == htype) {
				return hacks[i];
			}
		}
		return null;
	}

	// debug only
	public static void DoReset(int toLevel = 0, bool unlockAll = false) {
		for (int i = 0; i < hacks.Length; i++) {
			NanoHack hack = hacks[i];
			if (hack.PlayerUsable()) {
				// Resetting to level 0 or below touches every usable hack. Raising to a positive
				// level changes only hacks already above 0, unless unlockAll is set.
				if (toLevel < 1 || hack.level > 0 || unlockAll) {
					hack.level = toLevel;
				}
			} else {
				hack.level = 0; // shouldn't be used but avoid negatives
			}
		}
	}
}

// various common front-end data
public class NanoItem {
	public enum ItemType {
		bot, hack, boost,		
	}
	public ItemType itype { get; protected set; }
	
	public int level;
	public int enemyLevel;
	public int minMapNoToAppear;
	protected string screenNameId;
	protected string descriptionId;
	protected string longInfoId;

	public NanoItem() {}

	public virtual string Name() {
		return LS.Get(screenNameId);
	}
	
	public virtual string Description(int atLevel) {
		return LS.Get(descriptionId);
	}

	public virtual string LongInfo() {
		return LS.Get(longInfoId);
	}

	/// <summary>
	/// Derives the description and info ids by suffix; SetDummyName below uses the one id for all
	/// three.
	/// </summary>
	protected void SetNames(string stringId) {
		screenNameId = stringId;
		descriptionId = stringId + ".desc";
		longInfoId = stringId + ".info";
	}
	
	protected void SetDummyName(string stringId) {
		screenNameId = stringId;
		descriptionId = stringId;
		longInfoId = stringId;
	}

	public virtual bool IsReal() {
		return false;
	}
}
