/*
 * Captures, scores and serializes an enemy or player defense layout on a map. EntitySnapShot
 * records one hero (bot model, levels, skills, position) or one building position. PlayerDefense
 * keeps ordered lists of these: StoreMap fills them from live deploys and buildings, UpdateMap
 * moves the buildings back into place, and Serialize and Deserialize convert them to and from a
 * flat JSON number format. Threat and the power thresholds are derived from hero levels and the
 * basic bot level. MultiplayerHistoryMatch is a server record of one attack against the player.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

/// <summary>
/// One entry of a defense: a hero when botModel is set, or a building when it is null, plus its
/// position.
/// </summary>
public class EntitySnapShot {
    public Pos pos;

    public NanoBotModel botModel;
    public int botLevel;
    public int botEvolveLevel;
    public int[] skillLevel;

    /// <summary>
    /// Serialized as the lowest bit of one number and read back from that bit.
    /// </summary>
    public bool dropOnDemand;

    public EntitySnapShot() {
    }

    // Building MUST be a station and part of enemy defense!
    public EntitySnapShot(Building b) {
        // With no model, the snapshot counts as a building and serializes as its list index
        // followed by its position.
        botModel = null;
        pos = b.pos;
    }

    public EntitySnapShot(NanoBotModel bot) {
        CopyPlayerBot(bot);
        pos = Pos.outOfField;
    }

    // EnemyHeroDeploy MUST be a part of enemy defense!
    public EntitySnapShot(EnemyHeroDeploy ed) {
        NanoBotModel m = NanoBotModel.Find(ed.botModelType);
        CopyPlayerBot(m);
        pos = ed.pos;
        dropOnDemand = ed.dropOnDemand;
    }

    bool IsHero() {
        return botModel != null;
    }

    public bool HasCustomSkillLevels() {
        // Only the first skill slot is checked to decide whether the snapshot has custom skill
        // levels.
        return skillLevel != null && skillLevel[0] > 0;
    }

    void CopyPlayerBot(NanoBotModel m) {
        botModel = m;
        botLevel = m.level;
        botEvolveLevel = m.evolveLevel;
        // The levels are copied value by value, so the snapshot keeps them until UpdateStats pulls
        // them in again.
        skillLevel = new int[NanoBotModel.SKILLS];
        for (int i = 0; i < skillLevel.Length; i++)
            skillLevel[i] = m.skillLevel[i];
    }

    /// <summary>
    /// Brings the stored levels in line with the live model and returns true if any level differed.
    /// Building snapshots always return false.
    /// </summary>
    public bool UpdateStats() {
        bool changed = false;
        if (botModel != null) {
            int lvl = botModel.level;
            if (botLevel != lvl) {
                botLevel = lvl;
                changed = true;
            }
            int evolveLvl = botModel.evolveLevel;
            if (botEvolveLevel != evolveLvl) {
                botEvolveLevel = evolveLvl;
                changed = true;
            }
            for (int si = 0; si < NanoBotModel.SKILLS; si++) {
                if (skillLevel[si] != botModel.skillLevel[si]) {
                    skillLevel[si] = botModel.skillLevel[si];
                    changed = true;
                }
            }
        }

        return changed;
    }

    /// <summary>
    /// A hero writes eight numbers: type, level plus evolve level times 100, three skills, drop
    /// flag, x and y. A building writes three: index, x and y. Hero values come from the live
    /// model, not from the stored levels.
    /// </summary>
    public void SerializeTo(JSONArray arr, int index) {
        if (IsHero()) {
            arr.Add((int) botModel.btype);
            arr.Add(botModel.level + botModel.evolveLevel * 100);
            arr.Add(botModel.skillLevel[0]);
            arr.Add(botModel.skillLevel[1]);
            arr.Add(botModel.skillLevel[2]);
            arr.Add(dropOnDemand ? 1 : 0);
        } else {
            arr.Add(index);
        }
        arr.Add(pos.x);
        arr.Add(pos.y);
    }

    /// <summary>
    /// Reads one entry starting at i and leaves i just past it, so callers loop until the array
    /// ends. For example, a levels value of 207 becomes level 7 and evolve level 2.
    /// </summary>
    public static EntitySnapShot Deserialize(JSONArray arr, bool asHero, ref int i) {
        EntitySnapShot ess = new EntitySnapShot();
        if (asHero) {
            NanoBotModel.Type btype = (NanoBotModel.Type) (int) arr[i++].Number;
            ess.botModel = NanoBotModel.Find(btype);
            int levels = (int) arr[i++].Number;
            ess.botLevel = levels % 100;
            ess.botEvolveLevel = levels / 100;
            ess.skillLevel = new int[3];
            ess.skillLevel[0] = (int) arr[i++].Number;
            ess.skillLevel[1] = (int) arr[i++].Number;
            ess.skillLevel[2] = (int) arr[i++].Number;
            int dropOnDemand = (int) arr[i++].Number;
            ess.dropOnDemand = (dropOnDemand & 1) == 1;
        } else {
            ess.botModel = null;
            // The building's stored index is skipped; its order in the list stands in for it.
            i++;
        }
        int x = (int) arr[i++].Number;
        int y = (int) arr[i++].Number;
        ess.pos = new Pos(x, y);

        return ess;
    }
}

/// <summary>
/// One attack on the player as reported by the server. replay, wasFresh and defense are not set by
/// this constructor.
/// </summary>
public class MultiplayerHistoryMatch {
    public NanoOtherPlayer attacker;
    public int attacks;
    public int bestResult;
    public int revengesLeft;
    public int trophyMod;

    public string matchId;
    public string replayId;
    public JSONObject replay;
    public bool seen;
    public bool wasFresh;
    public int ts;

    public PlayerDefense defense;

    // Parse from server
    public MultiplayerHistoryMatch(JSONObject obj) {
        attacker = new NanoOtherPlayer(obj.GetObject("attackerSubState"));
        attacks = PUtils.GetInt(obj, "attacks");
        bestResult = PUtils.GetInt(obj, "bestResult");
        trophyMod = PUtils.GetInt(obj, "trophies");
        revengesLeft = PUtils.GetInt(obj, "revengesLeft");
        replayId = obj.GetString("replayId");
        matchId = obj.GetString("matchId");
        seen = obj.GetBoolean("seen");
        ts = PUtils.GetInt(obj, "when");
    }
}

/// <summary>
/// A full defense setup for one map; heroSetups and buildingSetups are matched to the map's deploys
/// and buildings by index.
/// </summary>
public class PlayerDefense {
    public int basicBotSkillLevel;
    public int hackNo;
    public NanoLevelMap lmap;
    public bool initialized;
    public List<EntitySnapShot> heroSetups;
    public List<EntitySnapShot> buildingSetups;

    public NanoOtherPlayer defender;
    public int ts;
    public int lastResult;

    public int lastAttackerTrophyMod;
    public int lastDefenderTrophyMod;
    public bool lastReported;
    public JSONObject replayJson;

    public int bestResult;
    public int longestMatch;
    public int timesTriedToWin;

    public bool forRevenge;
    public string revengeToMatchId;

    public string poolId;
    public bool testedAtAll;
    public bool testedAfterMods;

    /// <summary>
    /// Deserialize accepts only versions from 3 up to this value.
    /// </summary>
    static int VERSION = 3;

    public PlayerDefense(NanoLevelMap lmap) {
        heroSetups = new List<EntitySnapShot>();
        buildingSetups = new List<EntitySnapShot>();
        this.lmap = lmap;
        hackNo = NanoPart.emptyHack;
        initialized = false;
    }

    public bool IsOwn() {
        // A defense with no defender belongs to the local player.
        return defender == null;
    }

    public bool IsRevenge() {
        return !string.IsNullOrEmpty(revengeToMatchId);
    }

    /// <summary>
    /// Building snapshots are applied in array order, so buildings must come in the same order
    /// StoreMap saw them; extra setups beyond the array are dropped with a warning.
    /// </summary>
    public void UpdateMap(Building[] buildings) {
        NanoBotModel.basicModel.SetEnemyLevel(basicBotSkillLevel);
        for (int i = 0; i < buildingSetups.Count; i++) {
            if (i >= buildings.Length) {
                Debug.LogWarning("Has more buildingSetups than buildings!");
                break;
            }

            if (NanoMeta.debugLogging)
                Debug.Log("Moving building #" + i + " to " + buildingSetups[i].pos);

            buildings[i].UpdateOriginalPos(buildingSetups[i].pos);
        }
    }

    public EntitySnapShot EnemyHero(int idx) {
        return heroSetups[idx];
    }

    public int Threat() {
        int sum = 0;
        for (int i = 0; i < heroSetups.Count; i++)
            sum += heroSetups[i].botLevel;

        // Example: hero levels 10, 20 and 30 with basic level 5 give round(60*4/3) + 15 = 95.
        sum = PUtils.RoundToInt(sum * 4f / heroSetups.Count) + basicBotSkillLevel * 3;
        return sum;
    }

    int BasePowerThreshold() {
        int heroPower = 0;
        int validHeroCount = 0;
        for (int i = 0; i < heroSetups.Count; i++) {
            // Heroes at level 0 count toward neither the power total nor the hero count.
            if (heroSetups[i].botLevel > 0) {
                heroPower += heroSetups[i].botLevel;
                validHeroCount++;
            }
        }
        if (validHeroCount == 1)
            return basicBotSkillLevel * 9 + heroPower * 6;   // strong bot
        if (validHeroCount == 2)
            return basicBotSkillLevel * 5 + heroPower * 10 / 2;
        // This branch also covers zero valid heroes or more than three. Example for two heroes at
        // 10 and 20 with basic level 5: 25 + 30*10/2 = 175, so Green is 175*12/10+15 = 225 and Red
        // is 175*9/10-15 = 142.
        return basicBotSkillLevel * 4 + heroPower * 11 / 3;  // three mid-level heroes
    }

    public int GreenPowerThreshold() {
        return BasePowerThreshold() * 12 / 10 + 15;
    }

    public int RedPowerThreshold() {
        return BasePowerThreshold() * 9 / 10 - 15;
    }

    public void InitEnemyHeroDeploysForNewMap(EnemyHeroDeploy[] heroDeploys, NanoBotModel[] heroesInUse) {
        // When the second hero slot is empty, the first two unlocked elites are used instead.
        if (heroesInUse[1].btype == NanoBotModel.Type.none) { // Only one?
            heroesInUse = PUtils.SubArray(NanoBotModel.UnlockedElitesArray(), 0, 2);
        }
        if (heroDeploys.Length == 1) {
            heroDeploys[0].UpdateModel(heroesInUse[PUtils.Rnd(0, 1)]);
        } else if (heroDeploys.Length == 2) {
            heroDeploys[0].UpdateModel(heroesInUse[0]);
            heroDeploys[1].UpdateModel(heroesInUse[1]);
        } else if (heroDeploys.Length == 3) {
            heroDeploys[0].UpdateModel(heroesInUse[0]);
            heroDeploys[1].UpdateModel(heroesInUse[1]);
            // The first eligible model is always taken. Each later one replaces it when
            // PUtils.Rnd(0, count so far) returns 0. Eligible models sit after FIRST_BASIC, have a
            // level above 0, and are not already deployed. If none qualifies, the third deploy
            // keeps its model.
            int rndElites = 0;
            for (int i = NanoBotModel.FIRST_BASIC + 1; i < NanoBotModel.models.Length; i++) {
                NanoBotModel m = NanoBotModel.models[i];
                if (m.level > 0 && m != heroesInUse[0] && m != heroesInUse[1]) {
                    if (PUtils.Rnd(0, rndElites++) == 0)
                        heroDeploys[2].UpdateModel(m);
                }
            }
        }
    }

    public int UpdateStats() {
        int numChanged = 0;
        int basicLevel = NanoBotModel.basicModel.level;
        // The basic level only ever rises, and each raised item adds one to the count.
        if (basicLevel > basicBotSkillLevel) {
            basicBotSkillLevel = basicLevel;
            numChanged++;
        }

        for (int i = 0; i < heroSetups.Count; i++) {
            if (heroSetups[i].UpdateStats())
                numChanged++;
        }

        return numChanged;
    }

    public NanoBotModel RandomDefendingHero() {
        EntitySnapShot ess = PUtils.PickRandom(heroSetups);
        return ess != null ? ess.botModel : null;
    }

    /// <summary>
    /// Replaces both lists with fresh snapshots of the live deploys and buildings, in array order,
    /// and marks the defense initialized.
    /// </summary>
    public void StoreMap(EnemyHeroDeploy[] heroDeploys, Building[] buildings) {
        basicBotSkillLevel = NanoBotModel.basicModel.level;
        heroSetups.Clear();
        for (int i = 0; i < heroDeploys.Length; i++) {
            heroSetups.Add(new EntitySnapShot(heroDeploys[i]));
            if (NanoMeta.debugLogging)
                Debug.Log("-- Stored " + heroDeploys[i].botModelType + " to index " + i);
        }

        buildingSetups.Clear();
        for (int i = 0; i < buildings.Length; i++)
            buildingSetups.Add(new EntitySnapShot(buildings[i]));

        initialized = true;
    }

    public JSONObject Serialize() {
        JSONObject obj = new JSONObject();
        obj.Add("version", VERSION);
        obj.Add("mapId", lmap.mapId);
        obj.Add("basicBotLevel", basicBotSkillLevel);
        obj.Add("hackNo", hackNo);
        JSONArray arr;
        arr = new JSONArray();
        for (int i = 0; i < heroSetups.Count; i++)
            heroSetups[i].SerializeTo(arr, i);
        obj.Add("heroes", arr);
        arr = new JSONArray();
        for (int i = 0; i < buildingSetups.Count; i++)
            buildingSetups[i].SerializeTo(arr, i);
        obj.Add("buildings", arr);

        return obj;
    }

    public static PlayerDefense Deserialize(JSONObject json) {
        if (json == null)
            return null;

        int version = PUtils.GetInt(json, "version");
        // Versions outside 3 to VERSION are rejected.
        if (version < 3)
            return null;
        if (version > VERSION)
            return null;
        string mapId = json.GetString("mapId");
        NanoLevelMap lmap = NanoWorld.FindMap(mapId);
        if (lmap == null) {
            Debug.LogWarning("Cannot find defense map '" + mapId + "'");
            return null;
        }
        PlayerDefense defn = new PlayerDefense(lmap);
        defn.basicBotSkillLevel = PUtils.GetInt(json, "basicBotLevel");
        if (json.ContainsKey("hackNo"))
            defn.hackNo = PUtils.GetInt(json, "hackNo");
        if (json.ContainsKey("pvpPoolId"))
            defn.poolId = json.GetString("pvpPoolId");

        int i = 0;
        JSONArray arr = json.GetArray("heroes");
        if (arr.Length < 1) {
            Debug.LogWarning("Defense without titans?? In pool " + defn.poolId);
            return null;
        }
        while (i < arr.Length)
            defn.heroSetups.Add(EntitySnapShot.Deserialize(arr, true, ref i));
        i = 0;
        arr = json.GetArray("buildings");
        // This counts numbers, not entries; each building takes three numbers.
        if (arr.Length < 4) {
            Debug.LogWarning("Defense with too few buildings?? In pool " + defn.poolId);
            return null;
        }
        while (i < arr.Length)
            defn.buildingSetups.Add(EntitySnapShot.Deserialize(arr, false, ref i));

        defn.initialized = true;

        return defn;
    }
}
