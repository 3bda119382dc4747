/*
 * Holds a fixed static table of boosts together with each one's per-game state, counted in game
 * turns. Entries before FIRST_SUPER are passive and count as active only through selection. The
 * rest start in cooldown and move through ready, active and back to cooldown as UpdateAll is
 * called with the current turn. InitAllForGame resets every entry for a new game, Use starts an
 * effect, and level scales both value and effect time. Static helpers count owned and available
 * boosts, top them up, and pick a random boost for a chest, weighting against boosts already held
 * or already given.
 */
using UnityEngine;

public class NanoBoost : NanoItem
{
    /// <summary>
    /// Members after none are numbered from 2, so instant_panic_nuke is 2 and block_rain is 11.
    /// shock_wave has no entry in the boosts table, so Find returns null for it.
    /// </summary>
    public enum Type
    {
        none,
        instant_panic_nuke = 2,
        resurrect_corpses,
        temporal_extra_damage,
        temporal_double_speed,
        emp_bomb,
        cluster_bomb,
        carpet_bomb,
        shock_wave,
        beacon,
        block_rain
    }

    public static readonly float panicNukeFreeze = 0.5f;
    public static readonly int panicNukeHeal = 10000;
    public static readonly float shockWaveDamageDividerForRadius = 100f;
    public static readonly float shockWaveDamageDividerForStunTime = 500f;
    public static readonly int beaconBaseAttraction = 200;
    public static readonly float resurrectFrequenceInSeconds = 1.5f;

    private static readonly float SHORT_COOLDOWN = 8f;
    private static readonly float MEDIUM_COOLDOWN = 12f;
    private static readonly float LONG_COOLDOWN = 16f;

    /// <summary>
    /// Indexes 0 and 1 use the short constructor and stay passive. Indexes from FIRST_SUPER on
    /// start in cooldown. Order matters because GetChestBoost feeds each entry's position after
    /// FIRST_SUPER into its weight.
    /// </summary>
    public static NanoBoost[] boosts =
    {
        new NanoBoost(Type.none, "?"),
        new NanoBoost(Type.instant_panic_nuke, "Panic Nuke"),
        new NanoBoost(Type.cluster_bomb, "core.boost.cluster_bomb", 3000, 0f, SHORT_COOLDOWN, 0f, 2000),
        new NanoBoost(Type.temporal_extra_damage, "core.boost.boticide", 400, 3.5f, MEDIUM_COOLDOWN, 3f),
        new NanoBoost(Type.carpet_bomb, "core.boost.carpet_bomb", 3000, 0f, SHORT_COOLDOWN, 0f, 1000),
        new NanoBoost(Type.emp_bomb, "core.boost.emp_ray", 1, 4f, LONG_COOLDOWN, 3f),
        new NanoBoost(Type.temporal_double_speed, "core.boost.double_speed", 100, 6f, MEDIUM_COOLDOWN, 4f),
        new NanoBoost(Type.beacon, "core.boost.beacon_bomb", 3000, 3f, MEDIUM_COOLDOWN, 2f, 2000),
        new NanoBoost(Type.block_rain, "core.boost.block_rain", 1, 0f, SHORT_COOLDOWN, 0f),
        new NanoBoost(Type.resurrect_corpses, "core.boost.resurrect", 1, 3f, LONG_COOLDOWN, 5f)
    };

    public static readonly int FIRST_SUPER = 2;
    /// <summary>
    /// Ten table entries minus two gives 8 super power slots.
    /// </summary>
    public static readonly int maxBoosts = boosts.Length - FIRST_SUPER;
    public static NanoBoost none = boosts[0];
    public static NanoBoost nuke = boosts[1];

    public override bool IsReal()
    {
        return IsSuperPower();
    }

    public Type type;
    public int value;
    public int firstMapToUse;
    public float cooldownTime;
    public float effectTime;
    public bool noEntryArea;
    public int available;
    public int usedDuringPlay;
    public bool selected, selectedForEnemy;
    public State state;
    public int turnUsed;
    float timeBonusAtMaxLevel;
    int valueBonusFromMaxLevel;
    int cooldownTurns;
    int effectTurns;
    int inChest;

    /// <summary>
    /// A reused buffer of chest weights, one per table entry, allocated on the first GetChestBoost
    /// call.
    /// </summary>
    static float[] weighted;

    /// <summary>
    /// The table's first two entries stay passive. The others cycle through cooldown, ready, active
    /// and back to cooldown.
    /// </summary>
    public enum State
    {
        passive,
        active,
        cooldown,
        ready
    }
    
    public NanoBoost(Type type, string screenId)
    {
        this.type = type;
        this.SetDummyName(screenId);
        this.state = State.passive;
    }

    public NanoBoost(Type type, string stringId, int value, float effectTime, float cooldownTime, float timeBonusAtMaxLevel, int valueBonusFromMaxLevel = 0)
    {
        itype = ItemType.boost;
        this.type = type;
        this.SetNames(stringId);
        this.value = value;
        this.cooldownTime = cooldownTime;
        this.effectTime = effectTime;
        noEntryArea = (type == Type.shock_wave);
        this.timeBonusAtMaxLevel = timeBonusAtMaxLevel;
        this.valueBonusFromMaxLevel = valueBonusFromMaxLevel;
        available = 0;
        selected = selectedForEnemy = false;
        // A level of -1 marks a boost as not owned. CanUse, Use, RechargeBoosts and WeightInChest
        // all require level >= 0.
        level = -1;
        state = State.cooldown;
    }

    void InitForGame(bool devMode, float cooldownMultiplier)
    {
        turnUsed = 0;
        usedDuringPlay = 0;
        // Passive entries only have their counters cleared. The others restart in cooldown with
        // the full cooldown ahead of them.
        if (state != State.passive)
        {
            state = State.cooldown;
            cooldownTurns = PlayerCooldownTurns();
            if (cooldownMultiplier > 1f)
            {
                // A multiplier above 1 moves turnUsed above zero so the first cooldown lasts
                // longer. For example, 10 turns with a 1.5 multiplier sets turnUsed to 5, giving
                // 15 turns before ready.
                turnUsed = PUtils.RoundToInt(cooldownTurns * (cooldownMultiplier - 1f));
            }
        }
    }

    public bool IsSuperPower()
    {
        return state != State.passive;
    }

    public bool HasIncreasedValue()
    {
        return valueBonusFromMaxLevel != 0;
    }

    public float SingleLevelValueEffect()
    {
        return valueBonusFromMaxLevel / 10;
    }

    public bool HasEffectTime()
    {
        return effectTime > 0;
    }

    public float SingleLevelTimeEffect()
    {
        return timeBonusAtMaxLevel / 10f;
    }

    /// <summary>
    /// Each level adds a tenth of the bonus in integer arithmetic, so the full bonus is reached at
    /// level 10. For example, cluster bomb at level 5 gives 3000 + 2000*5/10 = 4000.
    /// </summary>
    public int ValueAtLevel(int lvl)
    {
        if (lvl < 0) lvl = 0;
        if (HasIncreasedValue())
        {
            return value + (valueBonusFromMaxLevel * lvl / 10);
        }
        else
        {
            return value;
        }
    }

    public float PlayerEffectTime()
    {
        return EffectTimeAtLevel(level);
    }

    /// <summary>
    /// Boticide at level 4 gives 3.5 + 3*4/10 = 4.7 seconds. Boosts with no base effect time get 0
    /// at every level.
    /// </summary>
    public float EffectTimeAtLevel(int lvl)
    {
        if (lvl < 0) lvl = 0;
        if (HasEffectTime())
        {
            return (effectTime + timeBonusAtMaxLevel * lvl / 10);
        }
        return 0;
    }

    public float CooldownTime()
    {
        return cooldownTime;
    }

    int PlayerCooldownTurns()
    {
        // Converts the cooldown in seconds to whole turns using GameMap.TURNS_PER_SECOND, rounded.
        return PUtils.RoundToInt(CooldownTime() * GameMap.TURNS_PER_SECOND);
    }

    /// <summary>
    /// Each call moves the boost at most one step. Cooldown is counted from turnUsed, the turn of
    /// use, so the effect time runs inside the cooldown. For example, double speed with a 6 s
    /// effect and a 12 s cooldown is ready again 12 s after use.
    /// </summary>
    void UpdateState(int turn)
    {
        if (state == State.passive)
        {
            return;
        }
        else if (state == State.ready)
        {
            return;
        }
        else if (state == State.cooldown && turn >= turnUsed + cooldownTurns)
        {
            state = State.ready;
        }
        else if (state == State.active && turn >= turnUsed + effectTurns)
        {
            state = State.cooldown;
        }
    }

    public bool CanUse()
    {
        return (level >= 0 && available > 0 && state == State.ready);
    }

    public bool CouldUse()
    {
        return (level >= 0 && state == State.ready); // no amount check!!
    }

    /// <summary>
    /// Applies the same checks as CanUse. Effect and cooldown lengths are worked out at this
    /// moment, from the current level.
    /// </summary>
    public bool Use(int turn)
    {
        if (level >= 0 && available > 0 && state == State.ready)
        {
            state = State.active;
            turnUsed = turn;
            effectTurns = PUtils.RoundToInt(PlayerEffectTime()*GameMap.TURNS_PER_SECOND);
            cooldownTurns = PlayerCooldownTurns();
            usedDuringPlay++;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Cooldown still counts from turnUsed, so ending an effect early does not change when the
    /// boost becomes ready.
    /// </summary>
    public void End()
    {
        if (state == State.active)
        {
            state = State.cooldown;
        }
    }

    public float CooldownLeftPercent(int turn)
    {
        if (state == State.cooldown || state == State.active)
        {
            // Measured from the turn of use, so the value is 1 at use and keeps falling through
            // the active phase. For example, with 100 cooldown turns and use at turn 50, turn 80
            // gives 0.7.
            return Mathf.Clamp01((float)(turnUsed + cooldownTurns - turn) / (float)cooldownTurns);
        }
        return 0f;
    }

    public float EffectLeftPercent(int turn)
    {
        if (state == State.active)
        {
            return Mathf.Clamp01((float)(turnUsed + effectTurns - turn) / (float)effectTurns);
        }
        return 0f;
    }

    public int EffectLeftTurns(int turn)
    {
        if (state == State.active)
        {
           // This is not clamped, so once the effect time passes it reaches zero or below until
           // UpdateState moves the boost out of active.
           return (turnUsed + effectTurns - turn);
        }
        return 0;
    }

    /// <summary>
    /// Weight drops for boosts already held or already given in chests, and falls slightly further
    /// down the table. With nothing held or given, position 0 gets 1/3. One available and one given
    /// in a chest gives 1/11. Unowned or passive boosts get 0.
    /// </summary>
    float WeightInChest(int idx)
    {
        if (level < 0 || !IsSuperPower())
        {
            return 0f;
        }
        else
        {
            return 1f / (3f + available * 2f + inChest * 6f + idx);
        }
    }

    // Static stuff
    public static NanoBoost Find(Type type)
    {
        for (int i = 0; i < boosts.Length; i++)
        {
            if (boosts[i].type == type)
            {
                return boosts[i];
            }
        }
        return null;
    }

    public static int EffectiveValue(Type type, bool isEnemy)
    {
        NanoBoost boost = Find(type);
        // For the enemy, only selectedForEnemy counts. For the player, a passive boost counts
        // while selected and a super power counts only while active.
        bool active = isEnemy ? boost.selectedForEnemy : ((boost.selected && (boost.state == State.passive)) || boost.state == State.active);
        return (active ? boost.value : 0);
    }

    public static float EffectiveMultiplier(Type type, bool isEnemy)
    {
        // The value is a percentage bonus, so 100 gives 2x, 400 gives 5x, and an inactive boost
        // gives 1x.
        return (1f + EffectiveValue(type, isEnemy) / 100f);
    }

    public static void DoReset(int level = 0)
    {
    }

    public static void InitAllForGame(bool devMode, float cooldownMultiplier)
    {
        for (var i = 0; i < boosts.Length; i++)
        {
            var boost = boosts[i];
            boost.InitForGame(devMode, cooldownMultiplier);
        }
    }

    public static void UpdateAll(int turn)
    {
        for (var i = 0; i < boosts.Length; i++)
        {
            var boost = boosts[i];
            boost.UpdateState(turn);
        }
    }

    public static bool RechargeBoosts()
    {
        bool recharged = false;
        for (var i = 0; i < boosts.Length; i++)
        {
            var boost = boosts[i];
            // Gives one charge to each owned super power that has none. Returns true if any charge
            // was given.
            if (boost.IsSuperPower() && boost.level >= 0 && boost.available < 1)
            {
                recharged = true;
                boost.available = 1;
            }
        }
        return recharged;
    }

    public static int BoostCountOfAvailable(bool uniqueTypesOnly = false)
    {
        int result = 0;
        for (var i = 0; i < boosts.Length; i++)
        {
            var boost = boosts[i];
            if (boost.IsSuperPower() && boost.level >= 0 && boost.available > 0)
            {
                // With uniqueTypesOnly set, each boost counts once however many charges it has.
                if (uniqueTypesOnly)
                {
                    result += 1;
                }
                else
                {
                    result += boost.available;
                }
            }
        }
        return result;
    }

    public static int Unlocked()
    {
        int result = 0;
        for (var i = FIRST_SUPER; i < boosts.Length; i++)
        {
            // Counts super powers whose level is above 0.
            if (boosts[i].level > 0) result ++;
        }
        return result;
    }

    public static void ResetForChest()
    {
        for (var i = FIRST_SUPER; i < boosts.Length; i++)
        {
            boosts[i].inChest = 0;
        }
    }

    public static int LowestLevel()
    {
        // 99 is only a starting value. The result is the lowest super power level, which is -1 if
        // any super power is unowned.
        int result = 99;
        for (var i = FIRST_SUPER; i < boosts.Length; i++)
        {
            var boost = boosts[i];
            if (boost.level < result) result = boost.level;
        }
        return result;
    }

    public static NanoBoost GetChestBoost(int cnt, int nonBoosts)
    {
        if (weighted == null) weighted = new float[boosts.Length];

        float falloffChance = 0f;
        // Slot 0 is a chance of giving nothing, added only for a single-item pick when nonBoosts
        // is below 4 minus the unlocked count. For example, with one unlocked boost, nonBoosts
        // from 0 to 2 adds 0.1.
        if (cnt == 1 && nonBoosts < 4 - Unlocked()) falloffChance += 0.1f;

        for (var i = 0; i < boosts.Length; i++)
        {
            if (i == 0)
            {
                weighted[i] = falloffChance;
            }
            else
            {
                // The nuke at index 1 is passive and gets weight 0. Super powers get positions
                // from 0 upward.
                weighted[i] = boosts[i].WeightInChest(i - FIRST_SUPER);
            }
        }

        int chosen = PUtils.PickWeightedRandom(weighted);

        // An index below FIRST_SUPER means no boost is given.
        if (chosen < FIRST_SUPER)
        {
            return null;
        }
        else
        {
            // Raising inChest by cnt lowers this boost's weight for later picks until
            // ResetForChest clears it.
            boosts[chosen].inChest += cnt;
            return boosts[chosen];
        }
    }
    // Misc

    public static int CarpetExplosions(int lvl)
    {
        // Gives four explosions below level 4, five for levels 4 to 6, six for 7 to 9, and seven
        // from level 10 on.
        if (lvl >= 10)
        {
            return 7;
        }
        else if (lvl >= 7)
        {
            return 6;
        }
        else if (lvl >= 4)
        {
            return 5;
        }
        else
        {
            return 4;
        }
    }

    public static int MaxDropBlocks(int lvl)
    {
        // Level 0 gives 25 blocks and level 10 gives 75.
        return lvl * 5 + 25;
    }
}
