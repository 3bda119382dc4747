/*
 * Holds the catalog of bot models as one static table whose entries carry fixed combat stats
 * together with mutable progression state (level, unlock pieces, fitted gear, skill points and
 * alert flags), keeping separate level and skill arrays for the player's side and for enemies.
 * Combat code reads derived values such as FinalAtk, cooldowns in turns and skill effect values,
 * which scale the base stats by Config.Stats bonuses for the level and the fitted parts.
 * Progression runs through collecting pieces, Unlock, Equip into the slots that GearToSlot
 * assigns, and RaiseLevel once AllGearFitted holds. Static helpers sweep the whole table for
 * resets, random picks, counts and the player's XP.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class NanoBotModel
{
	/// <summary>
	/// Declaration order matters: IsReal tests btype &gt;= basic and Elite tests btype &gt; basic,
	/// so every value declared after basic counts as an elite bot.
	/// </summary>
	public enum Type
	{
		none,
		basic,
		tank,
		harvester,
		killer,
		killer_b,
		killer_c,
		tank_b,
		tank_c,
		harvester_b
	}

	public enum HeroRole
	{
		none,
		ripper,
		tank,
		forge
	}

	public enum SkillType
	{
		none,
		special_attack,
		drop,
		die,
		turret_protection,
		acid_protection,
		extra_range,
		regenerate,
		entry_shield,
		die_shield
	}

	/// <summary>
	/// PARTS is the number of gear slots and the length of fittedParts; SKILLS is the number of
	/// skill slots, where slot 0 holds the special attack for elites.
	/// </summary>
	public static readonly int PARTS = 5;

	public static readonly int SKILLS = 3;

	/// <summary>
	/// Distinct single bits, so the sums used in the models table give the same result as a bitwise
	/// OR, and each IsImmuneTo... method tests one bit.
	/// </summary>
	public static readonly int NONE = 0;

	public static readonly int TURRETS = 1;

	public static readonly int ACID = 2;

	public static readonly int EMP = 4;

	public static readonly int THICK = 8;

	public static readonly float basicAttackBonusPerBot = 0.333333f;

	/// <summary>
	/// Ranges at or below this value are treated as melee: they gain nothing from extra_range and
	/// HeroAttackRange gives them a squaredMax of 0.
	/// </summary>
	public static readonly float MELEE = 2f;

	/// <summary>
	/// Entries 0 and 1 are name-only placeholders made by the short constructor, which leaves
	/// skillLevel, enemySkillLevel and fittedParts null. Real bots start at FIRST_BASIC (index 2,
	/// the basic bot). The static sweeps either start at that index or test Elite() or plain int
	/// fields before touching anything else.
	/// </summary>
	public static NanoBotModel[] models = new NanoBotModel[11]
	{
		new NanoBotModel(Type.none, "core.generic.unknown"),
		new NanoBotModel(Type.none, "core.generic.locked"),
		new NanoBotModel(Type.basic, 0, "core.bot.basic", (int)(100f * Config.Map.basicBotAttackTime), 1f, Config.Map.basicBotAttackTime, 2000, 100, HeroRole.none, 0, NONE, SkillType.none, SkillType.none, HeroAttack.EffectType.none),
		new NanoBotModel(Type.killer, 1, "core.bot.killer", 3000, MELEE, 1f, 8000, 40, HeroRole.ripper, Config.Stats.baseCooldown, NONE, SkillType.drop, SkillType.die, HeroAttack.EffectType.explosion),
		new NanoBotModel(Type.tank, 1, "core.bot.tank", 4000, 7f, 1.6f, 20000, 20, HeroRole.tank, Config.Stats.baseCooldownForLasting, THICK, SkillType.die, SkillType.drop, HeroAttack.EffectType.emp),
		new NanoBotModel(Type.harvester, 2, "core.bot.harvester", 2000, 6f, 1.8f, 10000, 140, HeroRole.forge, Config.Stats.baseCooldown, NONE, SkillType.extra_range, SkillType.drop, HeroAttack.EffectType.emp),
		new NanoBotModel(Type.killer_b, 3, "core.bot.killer_b", 4000, MELEE, 1.2f, 12000, 30, HeroRole.ripper, Config.Stats.baseCooldown, TURRETS, SkillType.entry_shield, SkillType.die, HeroAttack.EffectType.explosion),
		new NanoBotModel(Type.tank_b, 3, "core.bot.tank_b", 3000, 10f, 1.8f, 13000, 25, HeroRole.tank, Config.Stats.baseCooldownForLasting, TURRETS + THICK, SkillType.die, SkillType.extra_range, HeroAttack.EffectType.explosion),
		new NanoBotModel(Type.harvester_b, 4, "core.bot.harvester_b", 2000, 6f, 2f, 15000, 110, HeroRole.forge, Config.Stats.baseCooldownForLasting, ACID + EMP, SkillType.entry_shield, SkillType.regenerate, HeroAttack.EffectType.none),
		new NanoBotModel(Type.killer_c, 4, "core.bot.killer_c", 3000, MELEE, 0.8f, 6000, 70, HeroRole.ripper, Config.Stats.baseCooldown, ACID + EMP, SkillType.die_shield, SkillType.drop, HeroAttack.EffectType.explosion),
		new NanoBotModel(Type.tank_c, 4, "core.bot.tank_c", 5000, 7f, 2.5f, 30000, 15, HeroRole.tank, Config.Stats.baseCooldown, ACID + EMP + THICK, SkillType.regenerate, SkillType.die_shield, HeroAttack.EffectType.none)
	};

	public static NanoBotModel none = models[0];

	public static NanoBotModel locked = models[1];

	public static NanoBotModel basicModel = models[2];

	public static NanoBotModel killer = models[3];

	public static NanoBotModel tank = models[4];

	public static NanoBotModel harvester = models[5];

	public static readonly int FIRST_BASIC = 2;

	/// <summary>
	/// 11 entries minus the 2 placeholders gives 9 real models.
	/// </summary>
	public static readonly int maxModels = models.Length - FIRST_BASIC;

	public int piecesNeeded
	{
		get;
		private set;
	}

	/// <summary>
	/// atk and body are base values that FinalAtk and FinalBody scale by a level and gear bonus
	/// percentage.
	/// </summary>
	private int atk;

	private int body;

	private int speed;

	private float baseAttackRange;

	/// <summary>
	/// Seconds between attacks before the attack-speed bonus; BasicAttackReloadTime divides it by
	/// the bonus multiplier.
	/// </summary>
	private float baseAttackFreq;

	/// <summary>
	/// Converted to turns in HeroSpecialCooldown by multiplying by GameMap.TURNS_PER_SECOND.
	/// </summary>
	private int baseCooldown;

	private int propertyFlags;

	public Type btype;

	public HeroRole heroRole;

	public SkillType[] skillType;

	public HeroAttack.EffectType effectTypeForSkills;

	/// <summary>
	/// 0 means locked. ResetAll starts the basic bot at 1 and elites at 0, and PiecesStillNeeded,
	/// Unlock and many checks depend on this.
	/// </summary>
	public int level;

	/// <summary>
	/// Tracked apart from level so enemy copies of a bot can be stronger or weaker; SetEnemyLevel
	/// keeps enemySkillLevel in step.
	/// </summary>
	public int enemyLevel;

	public int[] skillLevel;

	public int[] enemySkillLevel;

	/// <summary>
	/// Part id per slot, with 0 meaning empty; it is compared slot by slot against
	/// GearToSlot(level, i).
	/// </summary>
	public int[] fittedParts;

	public int pieces;

	public int evolveLevel;

	public int enemyEvolveLevel;

	/// <summary>
	/// Per-match counters, zeroed by InitAllForGame.
	/// </summary>
	public int wavesSpawned;

	public int turnDropped;

	public int timesUsed;

	public int turnEnemyDropped;

	/// <summary>
	/// Counts behind the alert badge: unspent skill points, and gear slots that could be filled now
	/// (see CountEquips).
	/// </summary>
	public int metaSkillUpgrades;

	public int metaEquips;

	public bool hasNewEquips;

	public bool isJustUnlocked;

	public int warpDamage;

	protected string screenNameId;

	protected string longInfoId;

	/// <summary>
	/// Scratch buffer for RandomBotPiece, allocated on first use and overwritten on every call, so
	/// each call's weights depend only on that call.
	/// </summary>
	private static float[] weighted = null;

	/// <summary>
	/// Placeholder constructor: it sets only the name and an empty skillType array.
	/// </summary>
	public NanoBotModel(Type btype, string screenId)
	{
		this.btype = btype;
		SetDummyName(screenId);
		level = 0;
		skillType = new SkillType[SKILLS];
		propertyFlags = 0;
	}

	public NanoBotModel(Type btype, int piecesNeeded, string stringId, int atk, float range, float freq, int body, int speed, HeroRole heroRole, int cooldown, int propertyFlags, SkillType skill2, SkillType skill3, HeroAttack.EffectType effectTypeForSkill)
	{
		this.btype = btype;
		this.piecesNeeded = piecesNeeded;
		SetNames(stringId);
		this.heroRole = heroRole;
		baseCooldown = cooldown;
		this.propertyFlags = propertyFlags;
		this.atk = atk;
		this.body = body;
		this.speed = speed;
		baseAttackRange = range;
		baseAttackFreq = freq;
		level = 0;
		enemyLevel = 0;
		pieces = 0;
		skillType = new SkillType[SKILLS];
		skillLevel = new int[SKILLS];
		enemySkillLevel = new int[SKILLS];
		// Elites get the special attack in slot 0 and their two table-given skills; the basic bot
		// keeps three SkillType.none slots.
		if (btype != Type.basic && btype != 0)
		{
			skillType[0] = SkillType.special_attack;
			skillType[1] = skill2;
			skillType[2] = skill3;
		}
		effectTypeForSkills = effectTypeForSkill;
		fittedParts = new int[PARTS];
		// At construction enemyLevel is 0 and Equipped never reports bonuses for enemies, so this
		// leaves enemySkillLevel at 0 for every slot.
		SetSkillPoints(true);
	}

	protected void SetNames(string stringId)
	{
		screenNameId = stringId;
		longInfoId = stringId + ".info";
	}

	protected void SetDummyName(string stringId)
	{
		screenNameId = stringId;
		longInfoId = stringId;
	}

	/// <summary>
	/// Without alsoTypes, slot 0 starts at level 1 and the rest at 0 for both sides; with alsoTypes
	/// every level becomes 0 and every type SkillType.none.
	/// </summary>
	private void ResetSkills(bool alsoTypes)
	{
		for (int i = 0; i < SKILLS; i++)
		{
			skillLevel[i] = enemySkillLevel[i] = (!alsoTypes && i == 0) ? 1 : 0;
			if (alsoTypes)
			{
				skillType[i] = SkillType.none;
			}
		}
	}

	/// <summary>
	/// Spreads points over the three slots round-robin, starting with slot 0, so the sum always
	/// equals points. Example: 5 points give (7/3, 6/3, 5/3) = 2, 2, 1. A fitted skill-bonus part
	/// adds one point, but only on the player side. Non-elites are left unchanged.
	/// </summary>
	public void SetSkillPoints(bool forEnemy)
	{
		if (Elite())
		{
			int points = Level(forEnemy);
			if (Equipped(forEnemy, NanoPart.Bonus.skill))
			{
				points++;
			}
			if (forEnemy)
			{
				enemySkillLevel[0] = (points + 2) / 3;
				enemySkillLevel[1] = (points + 1) / 3;
				enemySkillLevel[2] = points / 3;
			}
			else
			{
				skillLevel[0] = (points + 2) / 3;
				skillLevel[1] = (points + 1) / 3;
				skillLevel[2] = points / 3;
			}
		}
	}

	/// <summary>
	/// Leaves evolveLevel, timesUsed and warpDamage untouched; ResetAll clears those separately.
	/// </summary>
	public void ResetToLevel(int level)
	{
		this.level = level;
		ClearFittedParts();
		ResetSkills(alsoTypes: false);
		pieces = 0;
		metaSkillUpgrades = 0;
		metaEquips = 0;
		hasNewEquips = false;
		isJustUnlocked = false;
	}

	public string Name()
	{
		return LS.Get(screenNameId);
	}

	public string LongInfo()
	{
		return LS.Get(longInfoId);
	}

	/// <summary>
	/// Evolution 0 keeps the plain name; evolution 1 is shown as numeral II, since the base form
	/// counts as I.
	/// </summary>
	public string LongName(bool isEnemy)
	{
		string name = LS.Get(screenNameId);
		int evolution = (isEnemy ? enemyEvolveLevel : evolveLevel);
		if (evolution > 0)
		{
			name = LS.Format("core.bot.evolved", name, PUtils.ToRoman(evolution + 1));
		}
		return name;
	}

	/// <summary>
	/// Already-unlocked bots report 0 whatever pieces holds.
	/// </summary>
	public int PiecesStillNeeded()
	{
		if (level < 1)
		{
			return piecesNeeded - pieces;
		}
		return 0;
	}

	/// <summary>
	/// In the models table this marks the bots that need 4 pieces.
	/// </summary>
	private bool RareUnlock()
	{
		return piecesNeeded > 3;
	}

	public void Unlock()
	{
		level = 1;
		pieces = 0;
		ClearFittedParts();
	}

	public void ClearFittedParts()
	{
		for (int i = 0; i < fittedParts.Length; i++)
		{
			fittedParts[i] = 0;
		}
	}

	/// <summary>
	/// Out-of-range levels yield 0, meaning no gear. At level 1, slots 0 and 4 are always empty.
	/// Elites draw from gear numbers 1 to 5 and the basic bot from 11 to 15, and the basic bot gets
	/// no gear from level 10 up.
	/// </summary>
	public int GearToSlot(int lvl, int index)
	{
		if (lvl < 1 || lvl > Config.MetaBalance.maxBotLevel)
		{
			return 0;
		}
		if (lvl == 1)
		{
			switch (index)
			{
			case 0:
			case 4:
				return 0;
			}
		}
		if (Elite())
		{
			return NanoPart.GearNo(lvl, index + 1);
		}
		if (btype == Type.basic && lvl < 10)
		{
			return NanoPart.GearNo(lvl, index + 11);
		}
		return 0;
	}

	public bool IsReal()
	{
		return btype >= Type.basic;
	}

	/// <summary>
	/// ANDing in the level cap through CanRaiseLevel means a fully geared bot shows an alert only
	/// when it is actually allowed to level up.
	/// </summary>
	public bool NeedAlert(int maxLevel)
	{
		return isJustUnlocked || hasNewEquips || metaSkillUpgrades > 0 || CanRaiseLevel(maxLevel);
	}

	public int Level(bool isEnemy)
	{
		return isEnemy ? enemyLevel : level;
	}

	/// <summary>
	/// Five per level plus one per fitted part for elites; for example level 3 with 2 parts fitted
	/// gives 17. Locked bots give 0.
	/// </summary>
	public int PowerLevel()
	{
		if (level > 0)
		{
			int power = level * 5;
			if (Elite())
			{
				for (int i = 0; i < PARTS; i++)
				{
					if (fittedParts[i] != 0)
					{
						power++;
					}
				}
			}
			return power;
		}
		return 0;
	}

	public int MissionPower(HeroRole bonusRole)
	{
		int power = level;
		if (heroRole == bonusRole)
		{
			power = Config.MetaBalance.BonusRolePower(level);
		}
		return power;
	}

	public bool CanTheoreticallyRaiseLevel()
	{
		if (level > 0)
		{
			return level < Config.MetaBalance.maxBotLevel;
		}
		return false;
	}

	/// <summary>
	/// True when some slot at the current level asks for this part and does not already hold it.
	/// </summary>
	public bool CanFitPart(int partNo)
	{
		for (int i = 0; i < PARTS; i++)
		{
			if (partNo == GearToSlot(level, i) && fittedParts[i] != partNo)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Slots that need no gear must hold 0 for this to pass, so a stray part in an unused slot
	/// blocks leveling.
	/// </summary>
	public bool AllGearFitted()
	{
		for (int i = 0; i < PARTS; i++)
		{
			if (fittedParts[i] != GearToSlot(level, i))
			{
				return false;
			}
		}
		return true;
	}

	public bool CanRaiseLevel(int max)
	{
		if (!CanTheoreticallyRaiseLevel())
		{
			return false;
		}
		if (level >= max)
		{
			return false;
		}
		return AllGearFitted();
	}

	/// <summary>
	/// Does no checks of its own and does not recompute skill points; the next level starts with
	/// every slot empty.
	/// </summary>
	public void RaiseLevel()
	{
		level++;
		ClearFittedParts();
	}

	/// <summary>
	/// Example: level 4 with a chip fitted and evolveLevel 1 has 6 points available; skill levels
	/// 2, 2 and 1 leave 1 unassigned.
	/// </summary>
	public int UnassignedSkillPoints()
	{
		if (!Elite())
		{
			return 0;
		}
		if (level < 1)
		{
			return 0;
		}
		int available = level + ((fittedParts[NanoPart.CHIP_SLOT] > 0) ? 1 : 0) + evolveLevel;
		int assigned = 0;
		for (int i = 0; i < skillLevel.Length; i++)
		{
			assigned += skillLevel[i];
		}
		return available - assigned;
	}

	/// <summary>
	/// Returns two above the lowest current skill level, but never more than
	/// Config.Stats.skillMaxLevel; for example levels 3, 1 and 1 give 3 when the cap is higher.
	/// </summary>
	public int MaxSkillLevel()
	{
		int maxLevel = Config.Stats.skillMaxLevel;
		for (int i = 0; i < skillLevel.Length; i++)
		{
			maxLevel = Mathf.Min(skillLevel[i] + 2, maxLevel);
		}
		return maxLevel;
	}

	public bool HasAnyFittedPart()
	{
		for (int i = 0; i < PARTS; i++)
		{
			if (fittedParts[i] != 0)
			{
				return true;
			}
		}
		return false;
	}

	public int EmptyGearSlots()
	{
		int count = 0;
		for (int i = 0; i < PARTS; i++)
		{
			if (fittedParts[i] == 0 && GearToSlot(level, i) > 0)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Returns 0 when no empty slot needs gear.
	/// </summary>
	public int RandomNeededGear()
	{
		int result = 0;
		int candidates = 0;
		for (int i = 0; i < PARTS; i++)
		{
			int gearNo = GearToSlot(level, i);
			if (fittedParts[i] == 0 && gearNo > 0)
			{
				// candidates counts the ones before this one, so the k-th candidate replaces the
				// result with chance 1 in k, a uniform reservoir pick; the first candidate always
				// wins its Rnd(0,0).
				if (PUtils.Rnd(0, candidates) == 0)
				{
					result = gearNo;
				}
				candidates++;
			}
		}
		return result;
	}

	/// <summary>
	/// Elites can gear up through level 10 and the basic bot through 9, matching the limits in
	/// GearToSlot.
	/// </summary>
	public int MaxLevelWithGear()
	{
		if (Elite())
		{
			return 10;
		}
		if (IsReal())
		{
			return 9;
		}
		return 0;
	}

	/// <summary>
	/// XP counts promotions and gear fitted: 3 parts for level 1, 5 for each full level after that,
	/// plus parts fitted at the current level. Example: an elite at level 3 with all 5 parts has 3
	/// + 5 + 5 = 13 equip units and 3 promotions. The basic bot starts at level 1, so it has one
	/// promotion fewer.
	/// </summary>
	public int XpValue()
	{
		if (level < 1)
		{
			return 0;
		}
		int equipUnits = 0;
		if (level == 1)
		{
			equipUnits += 3 - EmptyGearSlots();
		}
		else
		{
			equipUnits += 3;
			if (level < 10 || Elite())
			{
				equipUnits += 5 - EmptyGearSlots();
			}
		}
		if (level > 2)
		{
			equipUnits += 5 * (level - 2);
		}
		int promotions = level;
		if (!Elite())
		{
			promotions--;
		}
		return promotions * Config.MetaBalance.XpFromPromote() + equipUnits * Config.MetaBalance.XpFromEquip();
	}

	/// <summary>
	/// These role checks map each hero role onto AI behaviour: forge bots keep away from enemies
	/// and skip heroes as targets, and rippers head for buildings and have frenzy.
	/// </summary>
	public bool AvoidCloseEnemies()
	{
		return heroRole == HeroRole.forge;
	}

	public bool GoCloseToBuildings()
	{
		return heroRole == HeroRole.ripper;
	}

	public bool DoNotTargetHeroes()
	{
		return heroRole == HeroRole.forge;
	}

	public bool HasFrenzy()
	{
		return heroRole == HeroRole.ripper;
	}

	/// <summary>
	/// Only ranged bots scale with the skill level; melee bots keep their base range.
	/// </summary>
	private float AttackRange(int slvl)
	{
		float range = baseAttackRange;
		if (slvl > 0 && range > MELEE)
		{
			range *= 1f + Config.Stats.SpecialPercent(slvl);
		}
		return range;
	}

	public float AttackRange(bool isEnemy)
	{
		return AttackRange(SkillLevel(SkillType.extra_range, isEnemy));
	}

	/// <summary>
	/// Example: range 7 raised by 20% becomes 8.4, giving squaredMax (8.9)² = 79.21 and a return of
	/// 9. The return value is the ceiling, carried in a float.
	/// </summary>
	public float HeroAttackRange(bool isEnemy, out float squaredMax)
	{
		float range = AttackRange(isEnemy);
		if (range <= MELEE)
		{
			squaredMax = 0f;
		}
		else
		{
			squaredMax = (range + 0.5f) * (range + 0.5f);
		}
		return Mathf.CeilToInt(range);
	}

	/// <summary>
	/// The basic bot uses the fixed map value. For others, a larger speed bonus gives a bigger
	/// multiplier and so a shorter reload.
	/// </summary>
	public float BasicAttackReloadTime(bool isEnemy)
	{
		if (btype == Type.basic)
		{
			return Config.Map.basicBotAttackTime;
		}
		return baseAttackFreq / Config.Stats.BonusPercentAsMultiplier(Config.Stats.HeroAtkSpeedBonus(Level(isEnemy), Equipped(isEnemy, NanoPart.Bonus.atk_spd)));
	}

	/// <summary>
	/// The keys come from enum names, for example "core.skill.killer.0" for the special attack,
	/// "core.skill.drop.explosion" for a drop skill, and "core.skill.regenerate" otherwise, so
	/// renaming enum values changes the localization keys.
	/// </summary>
	private string BaseKey(int index)
	{
		if (index == 0)
		{
			return string.Format("core.skill.{0}.{1}", btype, index);
		}
		SkillType skillType = this.skillType[index];
		if (skillType == SkillType.drop || skillType == SkillType.die)
		{
			return string.Format("core.skill.{0}.{1}", skillType, SkillEffectType(index));
		}
		return string.Format("core.skill.{0}", skillType);
	}

	public string HeroSkillTitle(int index)
	{
		return LS.Get(BaseKey(index));
	}

	public string HeroSkillShortDescription(int index, int slvl)
	{
		// Level 0 is raised to 1 so unlearned skills show their level-1 values. The argument order
		// is the contract with the localized format strings.
		slvl = Mathf.Max(1, slvl);
		return LS.Format(BaseKey(index) + ".desc", Config.Stats.SpecialDamage(slvl), Config.Stats.SpecialDuration(slvl), Config.Stats.SpecialEffectValue(slvl), PUtils.PercentOutput(Config.Stats.SpecialPercent(slvl)), AttackRange(slvl).ToString("0.0"));
	}

	public string HeroSkillLongInfo(int index, int slvl)
	{
		slvl = Mathf.Max(1, slvl);
		return LS.Format(BaseKey(index) + ".info", Config.Stats.SpecialDamage(slvl), Config.Stats.SpecialDuration(slvl), Config.Stats.SpecialEffectValue(slvl), PUtils.PercentOutput(Config.Stats.SpecialPercent(slvl)), AttackRange(slvl).ToString("0.0"));
	}

	public string SkillUpgradeEffect(int index)
	{
		return LS.Format(BaseKey(index) + ".upgrade", Config.Stats.specialDamagePerLevel, Config.Stats.specialDurationPerLevel, Config.Stats.specialEffectValuePerLevel, PUtils.PercentOutput(Config.Stats.specialPercentPerLevel));
	}

	public string HeroAttackInfo()
	{
		return LS.Get(string.Format("core.bot.{0}.attack", btype));
	}

	public bool HasSkill(bool isEnemy, int index)
	{
		return HeroSkillLevel(isEnemy, index) > 0;
	}

	/// <summary>
	/// Indexes at or past SKILLS read as level 0.
	/// </summary>
	public int HeroSkillLevel(bool isEnemy, int index)
	{
		if (index < SKILLS)
		{
			return isEnemy ? enemySkillLevel[index] : skillLevel[index];
		}
		return 0;
	}

	/// <summary>
	/// The index is ignored: every skill of a bot shares one effect type.
	/// </summary>
	public HeroAttack.EffectType SkillEffectType(int index)
	{
		return effectTypeForSkills;
	}

	public float HeroSpecialEffectDuration(bool isEnemy)
	{
		return Config.Stats.SpecialDuration(HeroSkillLevel(isEnemy, 0));
	}

	public int HeroSpecialAttackDamage(bool isEnemy)
	{
		return Config.Stats.SpecialDamage(HeroSkillLevel(isEnemy, 0));
	}

	public int HeroSpecialEffectValue(bool isEnemy)
	{
		return Config.Stats.SpecialEffectValue(HeroSkillLevel(isEnemy, 0));
	}

	/// <summary>
	/// The level and gear bonus is taken off in seconds before conversion to turns. The initial
	/// cooldown at spawn is then scaled by acceleratedMultiplier and rounded.
	/// </summary>
	public int HeroSpecialCooldown(bool isEnemy, bool isInitial = false)
	{
		int cooldown = baseCooldown - Config.Stats.HeroCooldownBonus(Level(isEnemy), Equipped(isEnemy, NanoPart.Bonus.cooldown));
		cooldown *= GameMap.TURNS_PER_SECOND;
		if (isInitial)
		{
			cooldown = PUtils.RoundToInt((float)cooldown * Config.Stats.acceleratedMultiplier);
		}
		return cooldown;
	}

	/// <summary>
	/// Enemy bots never count as having fitted parts, so gear bonuses apply only to the player's
	/// bots.
	/// </summary>
	private bool Equipped(bool isEnemy, NanoPart.Bonus bonus)
	{
		if (!isEnemy)
		{
			for (int i = 0; i < fittedParts.Length; i++)
			{
				if (NanoPart.BonusClass(fittedParts[i]) == bonus)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Fitting the chip slot refreshes the unspent-skill count, since UnassignedSkillPoints adds
	/// one for a chip. The equip flag is then reused to signal that the bot can now level up.
	/// </summary>
	public void Equip(int partIndex, int partId, int maxLevel)
	{
		fittedParts[partIndex] = partId;
		if (partIndex == NanoPart.CHIP_SLOT)
		{
			metaSkillUpgrades = UnassignedSkillPoints();
		}
		if (CanRaiseLevel(maxLevel))
		{
			hasNewEquips = true;
		}
	}

	/// <summary>
	/// Explosion values are damage; EMP values are durations turned from seconds into whole turns;
	/// any other effect gives 0.
	/// </summary>
	private int ValueByEffect(HeroAttack.EffectType etype, bool isEnemy, int i)
	{
		switch (etype)
		{
		case HeroAttack.EffectType.explosion:
			return Config.Stats.SpecialDamage(HeroSkillLevel(isEnemy, i));
		case HeroAttack.EffectType.emp:
			return PUtils.RoundToInt(Config.Stats.SpecialDuration(HeroSkillLevel(isEnemy, i)) * (float)GameMap.TURNS_PER_SECOND);
		default:
			return 0;
		}
	}

	/// <summary>
	/// Scans only slots 1 and 2 (slot 0 is the special attack) and returns -1 when no learned drop
	/// skill exists, so callers can tell none apart from a value of 0.
	/// </summary>
	public int DropEffectValue(bool isEnemy)
	{
		for (int i = 1; i < SKILLS; i++)
		{
			if (skillType[i] == SkillType.drop && HasSkill(isEnemy, i))
			{
				HeroAttack.EffectType etype = SkillEffectType(i);
				return ValueByEffect(etype, isEnemy, i);
			}
		}
		return -1;
	}

	public int DieEffectValue(bool isEnemy)
	{
		for (int i = 1; i < SKILLS; i++)
		{
			if (skillType[i] == SkillType.die && HasSkill(isEnemy, i))
			{
				HeroAttack.EffectType etype = SkillEffectType(i);
				return ValueByEffect(etype, isEnemy, i);
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns the share of the damage dealt that is healed, or 0 without a learned regenerate
	/// skill.
	/// </summary>
	public float HeroRecoverHp(float dmg, bool isEnemy)
	{
		for (int i = 1; i < SKILLS; i++)
		{
			if (skillType[i] == SkillType.regenerate && HasSkill(isEnemy, i))
			{
				return dmg * Config.Stats.SpecialPercent(HeroSkillLevel(isEnemy, i));
			}
		}
		return 0f;
	}

	/// <summary>
	/// Returns the level of the first learned slot of the given type, or 0; callers such as
	/// AttackRange rely on 0 meaning no bonus.
	/// </summary>
	public int SkillLevel(SkillType stype, bool isEnemy)
	{
		for (int i = 1; i < SKILLS; i++)
		{
			if (skillType[i] == stype && HasSkill(isEnemy, i))
			{
				return HeroSkillLevel(isEnemy, i);
			}
		}
		return 0;
	}

	public bool IsImmuneToTurrets()
	{
		return (propertyFlags & TURRETS) > 0;
	}

	public bool IsImmuneToAcid()
	{
		return (propertyFlags & ACID) > 0;
	}

	public bool IsImmuneToEMP()
	{
		return (propertyFlags & EMP) > 0;
	}

	public bool IsThick()
	{
		return (propertyFlags & THICK) > 0;
	}

	public float HeroSkillDuration(int lvl)
	{
		return Config.Stats.SpecialDuration(lvl);
	}

	public int FinalAtk(bool isEnemy)
	{
		return FinalAtk(Level(isEnemy), Equipped(isEnemy, NanoPart.Bonus.atk));
	}

	public int FinalAtk(int lvl, bool equipped = false)
	{
		// Elites use the hero bonus table, which accounts for gear; the basic bot uses its own
		// table and ignores the equipped flag. The result is rounded to an int.
		int bonus = (Elite() ? Config.Stats.HeroAtkBonus(lvl, equipped) : Config.Stats.BasicBotAtkBonus(lvl));
		return PUtils.RoundToInt((float)atk * Config.Stats.BonusPercentAsMultiplier(bonus));
	}

	public int FinalBody(bool isEnemy)
	{
		return FinalBody(Level(isEnemy), Equipped(isEnemy, NanoPart.Bonus.def));
	}

	public int FinalBody(int lvl, bool equipped = false)
	{
		int bonus = (Elite() ? Config.Stats.HeroDefBonus(lvl, equipped) : Config.Stats.BasicBotDefBonus(lvl));
		return PUtils.RoundToInt((float)body * Config.Stats.BonusPercentAsMultiplier(bonus));
	}

	public int FinalSpeed(bool isEnemy)
	{
		return FinalSpeed(Level(isEnemy));
	}

	/// <summary>
	/// Speed does not scale: level and equipped are ignored.
	/// </summary>
	public int FinalSpeed(int lvl, bool equipped = false)
	{
		return speed;
	}

	/// <summary>
	/// Enemy skill points come from enemyLevel, so they are recomputed every time it changes.
	/// </summary>
	public void SetEnemyLevel(int lvl)
	{
		enemyLevel = lvl;
		SetSkillPoints(forEnemy: true);
	}

	public bool Elite()
	{
		return btype > Type.basic;
	}

	/// <summary>
	/// Counts empty slots that could be filled now. A slot counts if its gear number is positive
	/// and in stock, or if NanoPart.CanBeCrafted accepts the gear number.
	/// </summary>
	private void CountEquips()
	{
		int equippable = 0;
		if (level < 1)
		{
			return;
		}
		for (int i = 0; i < PARTS; i++)
		{
			if (fittedParts[i] == 0)
			{
				int gearNo = GearToSlot(level, i);
				if (gearNo > 0 && NanoPart.PartCount(gearNo) > 0 || NanoPart.CanBeCrafted(gearNo))
				{
					equippable++;
				}
			}
		}
		// The flag rises only when the count grows, for example from 1 to 2. It keeps its value
		// when the count stays the same and clears when the count drops or reaches 0.
		hasNewEquips = equippable > 0 && (equippable > metaEquips || (equippable == metaEquips && hasNewEquips));
		metaEquips = equippable;
	}

	public void UpdateFlags()
	{
		CountEquips();
		metaSkillUpgrades = UnassignedSkillPoints();
	}

	/// <summary>
	/// Recounting before clearing stores the current count in metaEquips, so the flag comes back
	/// only when later changes raise the count further.
	/// </summary>
	public bool ResetEquipFlag()
	{
		bool result = hasNewEquips;
		CountEquips();
		hasNewEquips = false;
		return result;
	}

	/// <summary>
	/// Elites drop out of warp once warpDamage reaches the full-damage limit; the basic bot only
	/// needs to be unlocked.
	/// </summary>
	public bool CanBeUsedInWarp()
	{
		if (level > 0)
		{
			if (Elite())
			{
				return warpDamage < Config.MetaBalance.warpFullDamage;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the first match, so Type.none yields the "unknown" placeholder; it returns null if
	/// no entry has the type.
	/// </summary>
	public static NanoBotModel Find(Type btype)
	{
		for (int i = 0; i < models.Length; i++)
		{
			if (models[i].btype == btype)
			{
				return models[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Placeholders are skipped. The basic bot returns to level 1 and every elite becomes locked
	/// again.
	/// </summary>
	public static void ResetAll()
	{
		for (int i = FIRST_BASIC; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			nanoBotModel.ResetToLevel((nanoBotModel.btype == Type.basic) ? 1 : 0);
			nanoBotModel.evolveLevel = 0;
			nanoBotModel.timesUsed = 0;
			nanoBotModel.warpDamage = 0;
		}
	}

	public static void SetAllToLevel(int toLevel, bool noLowering = false)
	{
		for (int i = 0; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			// A bot below the target always moves up; a bot above it moves down unless noLowering
			// is set. For example, with noLowering a level 5 bot stays at 5 when toLevel is 3.
			// Alert counters are cleared either way, and non-real entries go to level 0.
			if (nanoBotModel.level < toLevel || (nanoBotModel.level != toLevel && !noLowering))
			{
				nanoBotModel.pieces = 0;
				if (nanoBotModel.btype == Type.basic)
				{
					nanoBotModel.level = toLevel;
				}
				else if (nanoBotModel.Elite())
				{
					nanoBotModel.level = toLevel;
					nanoBotModel.ClearFittedParts();
					nanoBotModel.SetSkillPoints(forEnemy: false);
				}
				else
				{
					nanoBotModel.level = 0;
				}
			}
			nanoBotModel.metaSkillUpgrades = 0;
			nanoBotModel.metaEquips = 0;
			nanoBotModel.isJustUnlocked = false;
			nanoBotModel.hasNewEquips = false;
		}
	}

	public static int UnlockedElites()
	{
		int count = 0;
		for (int i = 0; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			if (nanoBotModel.Elite() && nanoBotModel.level > 0)
			{
				count++;
			}
		}
		return count;
	}

	public static NanoBotModel[] UnlockedElitesArray()
	{
		List<NanoBotModel> list = new List<NanoBotModel>();
		for (int i = 0; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			if (nanoBotModel.Elite() && nanoBotModel.level > 0)
			{
				list.Add(nanoBotModel);
			}
		}
		return list.ToArray();
	}

	public static bool CanFitPartInAnElite(int partNo)
	{
		for (int i = 0; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			if (nanoBotModel.Elite() && nanoBotModel.CanFitPart(partNo))
			{
				return true;
			}
		}
		return false;
	}

	public static int TotalMissingPieces()
	{
		int missing = 0;
		for (int i = 0; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			if (nanoBotModel.Elite() && nanoBotModel.level == 0)
			{
				missing += nanoBotModel.PiecesStillNeeded();
			}
		}
		return missing;
	}

	public static bool HasLockedNonRare()
	{
		for (int i = 0; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			if (nanoBotModel.Elite() && nanoBotModel.level == 0 && !nanoBotModel.RareUnlock())
			{
				return true;
			}
		}
		return false;
	}

	public static void ResetAllFlags()
	{
		for (int i = FIRST_BASIC; i < models.Length; i++)
		{
			models[i].hasNewEquips = false;
			models[i].isJustUnlocked = false;
		}
	}

	public static void InitAllForGame()
	{
		for (int i = 0; i < models.Length; i++)
		{
			models[i].wavesSpawned = 0;
			models[i].turnDropped = 0;
			models[i].turnEnemyDropped = 0;
		}
	}

	public static void InitAllForWarp()
	{
		for (int i = 0; i < models.Length; i++)
		{
			models[i].warpDamage = 0;
		}
	}

	public static int ElitesUsableInWarp()
	{
		int count = 0;
		// Starts past the basic bot, since it is never an elite.
		for (int i = FIRST_BASIC + 1; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			if (nanoBotModel.Elite() && nanoBotModel.CanBeUsedInWarp())
			{
				count++;
			}
		}
		return count;
	}

	public static bool AnyHeroesSpawned()
	{
		for (int i = 0; i < models.Length; i++)
		{
			if (models[i].Elite() && models[i].wavesSpawned > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Includes the basic bot; 99 is only a starting value that real entries replace.
	/// </summary>
	public static int LowestLevel()
	{
		int lowest = 99;
		for (int i = FIRST_BASIC; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			if (nanoBotModel.level < lowest)
			{
				lowest = nanoBotModel.level;
			}
		}
		return lowest;
	}

	public static int HighestLevelElite(bool includeBasicBot = false)
	{
		int highest = 0;
		int skip = (includeBasicBot ? 0 : 1);
		for (int i = FIRST_BASIC + skip; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			if (nanoBotModel.level > highest)
			{
				highest = nanoBotModel.level;
			}
		}
		return highest;
	}

	/// <summary>
	/// Any bot above level 1 counts, as does a level-1 bot with at least one part fitted.
	/// </summary>
	public static bool HasAnyEquippedGear()
	{
		for (int i = FIRST_BASIC; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			if (nanoBotModel.level > 1 || (nanoBotModel.level == 1 && nanoBotModel.HasAnyFittedPart()))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Picks which locked elite gets a piece. Weights are 1, or 0.5 for rare bots (0 while
	/// chestLevel is below 3 and a non-rare bot is still locked), halved again if the bot has no
	/// pieces yet, then divided by the pieces still needed. Example: a non-rare bot with 1 of 3
	/// pieces weighs 0.5, while an untouched rare bot needing 4 weighs 0.0625.
	/// </summary>
	public static NanoBotModel RandomBotPiece(int pickNo, int chestLevel = 99)
	{
		if (weighted == null)
		{
			weighted = new float[models.Length];
		}
		bool skipRare = false;
		if (chestLevel < 3 && HasLockedNonRare())
		{
			skipRare = true;
		}
		int candidates = 0;
		for (int i = 0; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			// A bot is eligible only if it can take pickNo more pieces without going past
			// piecesNeeded.
			if (nanoBotModel.Elite() && nanoBotModel.level < 1 && nanoBotModel.pieces <= nanoBotModel.piecesNeeded - pickNo)
			{
				float weight = 1f;
				if (nanoBotModel.RareUnlock())
				{
					if (skipRare)
					{
						weight = 0f;
					}
					else
					{
						weight = 0.5f;
					}
				}
				if (nanoBotModel.pieces == 0)
				{
					weight *= 0.5f;
				}
				if (weight > 0f)
				{
					candidates++;
				}
				weighted[i] = weight / (float)nanoBotModel.PiecesStillNeeded();
			}
			else
			{
				weighted[i] = 0f;
			}
		}
		// Returns null when every eligible bot has weight 0.
		if (candidates == 0)
		{
			return null;
		}
		int picked = PUtils.PickWeightedRandom(weighted);
		// Indexes up to FIRST_BASIC hold no elite, so such a pick gives null.
		if (picked <= FIRST_BASIC)
		{
			return null;
		}
		return models[picked];
	}

	/// <summary>
	/// Makes a uniform reservoir pick among unlocked bots and falls back to the killer when none is
	/// unlocked; the basic bot is skipped unless canAlsoReturnBasic is set.
	/// </summary>
	public static NanoBotModel GetRandomUnlockedElite(bool canAlsoReturnBasic = false)
	{
		int seen = 0;
		NanoBotModel result = killer;
		int skip = (canAlsoReturnBasic ? 0 : 1);
		for (int i = FIRST_BASIC + skip; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			if (nanoBotModel.level > 0 && PUtils.Rnd(0, seen++) == 0)
			{
				result = nanoBotModel;
			}
		}
		return result;
	}

	public static bool HasBotOnLevel(int level)
	{
		for (int i = FIRST_BASIC; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			if (nanoBotModel.level == level)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Sums the count highest mission powers among elites; powers of 0 are never placed. Example
	/// with count 2 and powers 3, 5 and 4: the slots go [3,0], then [3,5], then [4,5], for a total
	/// of 9.
	/// </summary>
	public static int MaxMissionPower(int count, HeroRole bonusRole)
	{
		int[] best = new int[count];
		for (int i = FIRST_BASIC + 1; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			int power = nanoBotModel.MissionPower(bonusRole);
			bool placed = false;
			// Places power into the first array slot holding a value below power, trying lower values
			// first (0, then 1, ...), so empty slots fill before weaker entries are replaced. The
			// result sums the best count powers found.
			for (int j = 0; j < power; j++)
			{
				for (int k = 0; k < best.Length; k++)
				{
					if (best[k] == j)
					{
						best[k] = power;
						placed = true;
						break;
					}
				}
				if (placed)
				{
					break;
				}
			}
		}
		int total = 0;
		for (int l = 0; l < best.Length; l++)
		{
			total += best[l];
		}
		return total;
	}

	/// <summary>
	/// Adds up XpValue over all real bots. Config.MetaBalance.FindCurrentLevel then turns the total
	/// into a level, and it can rewrite extraXp through the ref parameter.
	/// </summary>
	public static int FindPlayerLevel(out int extraXp)
	{
		extraXp = 0;
		for (int i = FIRST_BASIC; i < models.Length; i++)
		{
			NanoBotModel nanoBotModel = models[i];
			extraXp += nanoBotModel.XpValue();
		}
		return Config.MetaBalance.FindCurrentLevel(ref extraXp);
	}
}
