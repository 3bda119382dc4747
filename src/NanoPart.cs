using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The part catalogue and the player's part inventory. Every part has a number:
/// - core items 20 to 70 (Core) are owned, and nanopaste 5 (PASTE) until the save is next loaded,
///   which turns it into cash (NanoPlayerData.ParsePartItem); metal 1, tokens 50 and xp 60 are chest
///   and shop rewards only;
/// - hacks 1000 + effect * 10 + level (HackEffect, level 1 to MAX_HACK_LEVEL); 1000 is the empty
///   hack slot;
/// - gear 10000 + level * 1000 + slot - 1, level 1 to LAST_TIER. Slots 1 to 5 are the elite bots'
///   gear slots (NanoBotModel index + 1), 11 to 15 the basic bot's (index + 11) and 21 to 25 the
///   map drops, the ingredients of crafting. So the first slot of level 2 is 12000
///   (Config.Chest.initialForcedPart).
/// </summary>
public static class NanoPart {
	public enum Core {
		farm_ticket = 20,
		daily_tokens = 30,
		warp_shard = 40,
		trophies = 70
	}

	public enum Bonus {
		none,
		atk,
		atk_spd,
		cooldown,
		def,
		skill
	}

	public class CraftNeed {
		public int partNoA;
		public int partCountA;
		public int partNoB;
		public int partCountB;
	}

	static readonly int PASTE = 5;
	static readonly int HACK_BASE = 1000;
	static readonly int HACK_SPAN = 1000;
	static readonly int MAX_HACK_LEVEL = 3;

	static readonly int GEAR_BASE = 10000;
	static readonly int LEVEL_STEP = 1000;
	static readonly int FIRST_BOT_SLOT = 11;
	static readonly int FIRST_DROP_SLOT = 21;
	static readonly int SLOTS_IN_GROUP = 5;
	static readonly int DROP_LEVELS = 6;
	static readonly float RARE_DROP_CHANCE = 0.2f;

	public static readonly int LAST_TIER = 10;
	// the elite gear slot whose part (Bonus.skill) gives a skill point
	public static readonly int CHIP_SLOT = 2;
	public static readonly int emptyHack = HACK_BASE;

	// bonus of the slots 1 to 5 of each group; slots 1 and 5 (the outer ones) get gear from level 2
	static readonly Bonus[] slotBonus = { Bonus.atk_spd, Bonus.atk, Bonus.skill, Bonus.def, Bonus.cooldown };
	// by gear level: the level and the count of the drops that crafting it takes
	static readonly int[] dropLevelForGear = { 0, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6 };
	static readonly int[] dropCountForGear = { 0, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6 };
	// reward items that are not core parts, for their texts
	static readonly Dictionary<int, string> itemNames = new Dictionary<int, string> {
		{ 1, "metal" }, { 5, "paste" }, { 50, "tokens" }, { 60, "xp" }
	};

	// part number -> count owned; saved and loaded by NanoPlayerData
	public static List<KeyValuePair<int, int>> parts = new List<KeyValuePair<int, int>>();

	#region inventory
	public static void DoReset() {
		parts.Clear();
	}

	public static int PartCount(int partNo) {
		for (int i = 0; i < parts.Count; i++) {
			if (parts[i].Key == partNo)
				return parts[i].Value;
		}
		return 0;
	}

	public static int PartCount(Core core) {
		return PartCount((int)core);
	}

	public static void AddPart(int partNo, int amount) {
		SetCount(partNo, PartCount(partNo) + amount);
	}

	public static void AddPart(Core core, int amount) {
		AddPart((int)core, amount);
	}

	public static void UsePart(int partNo, int amount = 1) {
		SetCount(partNo, Mathf.Max(0, PartCount(partNo) - amount));
	}

	public static void UsePart(Core core, int amount) {
		UsePart((int)core, amount);
	}

	static void SetCount(int partNo, int count) {
		int i = parts.FindIndex(p => p.Key == partNo);
		if (i >= 0)
			parts.RemoveAt(i);
		if (count > 0)
			parts.Add(new KeyValuePair<int, int>(partNo, count));
	}

	/// <summary>
	/// Owned parts for the inventory, by part number.
	/// </summary>
	public static List<int> IdsForListing() {
		return Owned(Exists);
	}

	// the owned part numbers that pass, in order
	static List<int> Owned(Predicate<int> pass) {
		List<int> ids = new List<int>();
		for (int i = 0; i < parts.Count; i++) {
			if (parts[i].Value > 0 && pass(parts[i].Key))
				ids.Add(parts[i].Key);
		}
		ids.Sort();
		return ids;
	}
	#endregion

	public static bool Exists(int partNo) {
		if (IsGear(partNo)) {
			int level = GearLevel(partNo);
			// a slot number outside the three groups
			if (BonusClass(partNo) == Bonus.none)
				return false;
			if (IsDrop(partNo))
				return level <= DROP_LEVELS;
			if (IsLateGear(partNo) && level < 2)
				return false;
			// the basic bot takes no gear at the last level
			return !BotGear(partNo) || level < LAST_TIER;
		}
		if (IsHack(partNo)) {
			HackEffect effect = EffectAsHack(partNo);
			int level = HackLevel(partNo);
			return effect != HackEffect.none && Enum.IsDefined(typeof(HackEffect), effect)
				&& level >= 1 && level <= MAX_HACK_LEVEL;
		}
		return partNo == PASTE || Enum.IsDefined(typeof(Core), partNo);
	}

	#region gear
	public static int GearNo(int level, int slotIndex) {
		return GEAR_BASE + level * LEVEL_STEP + slotIndex - 1;
	}

	public static bool IsGear(int partNo) {
		return partNo >= GEAR_BASE + LEVEL_STEP && partNo < GEAR_BASE + (LAST_TIER + 1) * LEVEL_STEP;
	}

	public static int GearLevel(int partNo) {
		return IsGear(partNo) ? (partNo - GEAR_BASE) / LEVEL_STEP : 0;
	}

	public static int BonusNo(int partNo) {
		return IsGear(partNo) ? (partNo - GEAR_BASE) % LEVEL_STEP + 1 : 0;
	}

	public static Bonus BonusClass(int partNo) {
		int slot = BonusNo(partNo);
		int inGroup = (slot - 1) % 10 + 1;
		if (slot < 1 || inGroup > SLOTS_IN_GROUP || slot > FIRST_DROP_SLOT + SLOTS_IN_GROUP - 1)
			return Bonus.none;
		return slotBonus[inGroup - 1];
	}

	public static bool BotGear(int partNo) {
		int slot = BonusNo(partNo);
		return slot >= FIRST_BOT_SLOT && slot < FIRST_BOT_SLOT + SLOTS_IN_GROUP;
	}

	public static bool IsDrop(int partNo) {
		int slot = BonusNo(partNo);
		return slot >= FIRST_DROP_SLOT && slot < FIRST_DROP_SLOT + SLOTS_IN_GROUP;
	}

	/// <summary>
	/// Gear of the outer slots, which stay empty at level 1.
	/// </summary>
	public static bool IsLateGear(int partNo) {
		if (!IsGear(partNo) || IsDrop(partNo))
			return false;
		int inGroup = (BonusNo(partNo) - 1) % 10 + 1;
		return inGroup == 1 || inGroup == SLOTS_IN_GROUP;
	}

	public static bool IsFittable(int slotId, int partNo) {
		return partNo == slotId && Exists(partNo);
	}

	/// <summary>
	/// Any elite or basic bot gear of the level (clamped to 1 to LAST_TIER), drops aside.
	/// </summary>
	public static int RandomGearPart(int itemLevel) {
		int level = Mathf.Clamp(itemLevel, 1, LAST_TIER);
		List<int> gear = new List<int>();
		for (int i = 0; i < SLOTS_IN_GROUP; i++) {
			int elite = GearNo(level, 1 + i);
			int bot = GearNo(level, FIRST_BOT_SLOT + i);
			if (Exists(elite))
				gear.Add(elite);
			if (Exists(bot))
				gear.Add(bot);
		}
		return gear.PickRandom();
	}

	/// <summary>
	/// A drop of level itemType or the one above it (the drop levels go in pairs: 1-2, 3-4, 5-6).
	/// </summary>
	public static int RandomDropPart(int itemType) {
		List<int> drops = new List<int>();
		for (int level = itemType; level <= itemType + 1; level++) {
			for (int i = 0; i < SLOTS_IN_GROUP; i++) {
				drops.AddUnique(GearNo(Mathf.Clamp(level, 1, DROP_LEVELS), FIRST_DROP_SLOT + i));
			}
		}
		return drops.PickRandom();
	}

	static string BonusValueText(int partNo) {
		int level = GearLevel(partNo);
		switch (BonusClass(partNo)) {
		case Bonus.atk:
			return (Config.Stats.HeroAtkBonus(level, true) - Config.Stats.HeroAtkBonus(level)).SignedInt() + "%";
		case Bonus.def:
			return (Config.Stats.HeroDefBonus(level, true) - Config.Stats.HeroDefBonus(level)).SignedInt() + "%";
		case Bonus.atk_spd:
			return (Config.Stats.HeroAtkSpeedBonus(level, true) - Config.Stats.HeroAtkSpeedBonus(level)).SignedInt() + "%";
		case Bonus.cooldown:
			return (Config.Stats.HeroCooldownBonus(level) - Config.Stats.HeroCooldownBonus(level, true)).SignedInt();
		case Bonus.skill:
			return 1.SignedInt();
		default:
			return string.Empty;
		}
	}
	#endregion

	#region map drops
	/// <summary>
	/// Campaign maps after the training ones drop parts: the drop level rises from 1 to DROP_LEVELS
	/// over the campaign and the bonus goes round from map to map. 0 for other maps.
	/// </summary>
	public static int CommonDrop(int mapNo) {
		int campaign = NanoWorld.lastMapNo - NanoWorld.lastTrainingMapNo;
		int campaignIndex = mapNo - NanoWorld.lastTrainingMapNo - 1;
		if (campaignIndex < 0 || campaignIndex >= campaign)
			return 0;
		return GearNo(1 + campaignIndex * DROP_LEVELS / campaign, FIRST_DROP_SLOT + campaignIndex % SLOTS_IN_GROUP);
	}

	/// <summary>
	/// The drop of the next level with the common drop's bonus; none on maps of the last drop level.
	/// </summary>
	public static int RareDrop(int mapNo) {
		int common = CommonDrop(mapNo);
		if (common == 0 || GearLevel(common) >= DROP_LEVELS)
			return 0;
		return GearNo(GearLevel(common) + 1, BonusNo(common));
	}

	public static float RareDropChance(int mapNo) {
		return RareDrop(mapNo) > 0 ? RARE_DROP_CHANCE : 0f;
	}
	#endregion

	#region crafting
	/// <summary>
	/// Gear of the first level of its slot (1, or 2 for late gear) takes drops only; higher gear
	/// takes one of that first gear and drops. Null for parts that are not crafted.
	/// </summary>
	public static CraftNeed Recipe(int partNo) {
		if (!IsGear(partNo) || IsDrop(partNo) || !Exists(partNo))
			return null;
		int level = GearLevel(partNo);
		int slot = BonusNo(partNo);
		int firstLevel = IsLateGear(partNo) ? 2 : 1;
		int drop = GearNo(dropLevelForGear[level], FIRST_DROP_SLOT + (slot - 1) % 10);
		int dropCount = dropCountForGear[level];
		if (level == firstLevel)
			return new CraftNeed { partNoA = drop, partCountA = dropCount };
		return new CraftNeed { partNoA = GearNo(firstLevel, slot), partCountA = 1, partNoB = drop, partCountB = dropCount };
	}

	public static bool CanBeCraftedRightNow(int partNo) {
		CraftNeed recipe = Recipe(partNo);
		return recipe != null && PartCount(recipe.partNoA) >= recipe.partCountA
			&& (recipe.partCountB == 0 || PartCount(recipe.partNoB) >= recipe.partCountB);
	}

	/// <summary>
	/// True when the owned parts make it, crafting missing ingredients from their own recipes.
	/// </summary>
	public static bool CanBeCrafted(int partNo) {
		CraftNeed recipe = Recipe(partNo);
		if (recipe == null)
			return false;
		Dictionary<int, int> stock = new Dictionary<int, int>();
		for (int i = 0; i < parts.Count; i++)
			stock[parts[i].Key] = parts[i].Value;
		return CanMake(recipe.partNoA, recipe.partCountA, stock) && CanMake(recipe.partNoB, recipe.partCountB, stock);
	}

	// takes count of partNo from stock, crafting what stock lacks
	static bool CanMake(int partNo, int count, Dictionary<int, int> stock) {
		if (count <= 0)
			return true;
		int have;
		stock.TryGetValue(partNo, out have);
		int taken = Mathf.Min(have, count);
		stock[partNo] = have - taken;
		int missing = count - taken;
		if (missing == 0)
			return true;
		CraftNeed recipe = Recipe(partNo);
		return recipe != null && CanMake(recipe.partNoA, recipe.partCountA * missing, stock)
			&& CanMake(recipe.partNoB, recipe.partCountB * missing, stock);
	}

	/// <summary>
	/// Takes the recipe's parts and adds the crafted one; the caller pays the cash.
	/// </summary>
	public static void Craft(int partNo) {
		if (!CanBeCraftedRightNow(partNo))
			return;
		CraftNeed recipe = Recipe(partNo);
		UsePart(recipe.partNoA, recipe.partCountA);
		if (recipe.partCountB > 0)
			UsePart(recipe.partNoB, recipe.partCountB);
		AddPart(partNo, 1);
		if (NanoMeta.debugLogging) Debug.Log("Crafted part " + partNo);
	}

	/// <summary>
	/// True when partNo is the needed part or goes into crafting it.
	/// </summary>
	public static bool UsefulPartForNeed(int partNo, int neededPartNo) {
		if (neededPartNo <= 0)
			return false;
		if (partNo == neededPartNo)
			return true;
		CraftNeed recipe = Recipe(neededPartNo);
		return recipe != null
			&& ((recipe.partCountA > 0 && UsefulPartForNeed(partNo, recipe.partNoA))
				|| (recipe.partCountB > 0 && UsefulPartForNeed(partNo, recipe.partNoB)));
	}
	#endregion

	#region hacks
	public static bool IsHack(int partNo) {
		return partNo >= HACK_BASE && partNo < HACK_BASE + HACK_SPAN;
	}

	public static HackEffect EffectAsHack(int partNo) {
		return IsHack(partNo) ? (HackEffect)((partNo - HACK_BASE) / 10) : HackEffect.none;
	}

	public static int HackLevel(int partNo) {
		return IsHack(partNo) ? (partNo - HACK_BASE) % 10 : 0;
	}

	public static int HackRank(int partNo) {
		return HackLevel(partNo);
	}

	public static bool ValidHackNo(int partNo) {
		return IsHack(partNo) && Exists(partNo);
	}

	public static bool HasAnyHacks() {
		return Owned(ValidHackNo).Count > 0;
	}

	/// <summary>
	/// The empty hack first, then the owned hacks.
	/// </summary>
	public static List<int> HacksForListing() {
		List<int> hacks = Owned(ValidHackNo);
		hacks.Insert(0, emptyHack);
		return hacks;
	}
	#endregion

	#region texts
	// the key the part's texts start with; null for unknown parts
	static string TextKey(int partNo) {
		if (partNo == emptyHack)
			return "part.hack.empty";
		if (IsGear(partNo) && BonusClass(partNo) != Bonus.none)
			return (IsDrop(partNo) ? "part.drop." : BotGear(partNo) ? "part.botgear." : "part.gear.") + BonusClass(partNo);
		if (IsHack(partNo) && Exists(partNo))
			return "part.hack." + EffectAsHack(partNo);
		if (Enum.IsDefined(typeof(Core), partNo))
			return "part.core." + (Core)partNo;
		string item;
		if (itemNames.TryGetValue(partNo, out item))
			return "part.item." + item;
		return null;
	}

	// {0} of the description and long info: the gear level, or a hack's bonus
	static object TextValue(int partNo) {
		if (IsHack(partNo))
			return PUtils.PercentOutput(Config.Map.HackBonus(HackLevel(partNo)));
		return GearLevel(partNo);
	}

	public static string Name(int partNo) {
		return Text(partNo, string.Empty, IsHack(partNo) ? HackRank(partNo) : GearLevel(partNo));
	}

	public static string Description(int partNo) {
		return Text(partNo, ".desc", TextValue(partNo));
	}

	public static string LongInfo(int partNo) {
		return Text(partNo, ".info", TextValue(partNo));
	}

	// the text of the part's key with suffix; one text for all unknown parts
	static string Text(int partNo, string suffix, object value) {
		string key = TextKey(partNo);
		if (key == null)
			return LS.Get("core.generic.unknown");
		return LS.Format(key + suffix, value);
	}

	/// <summary>
	/// What fitting the gear gives, e.g. "+12%" attack; a drop and the nanobots' chip (no skill
	/// point: only titans take them) give their description.
	/// </summary>
	public static string EquipBonusName(int partNo) {
		if (!IsGear(partNo) || BonusClass(partNo) == Bonus.none)
			return string.Empty;
		if (IsDrop(partNo) || (BotGear(partNo) && BonusClass(partNo) == Bonus.skill))
			return Description(partNo);
		return LS.Format("part.bonus." + BonusClass(partNo), BonusValueText(partNo));
	}
	#endregion
}
