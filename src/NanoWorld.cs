/*
 * Builds and holds the static star map: the list of regular worlds, the flat list of all maps, and
 * separate warp and multiplayer worlds, all filled by Init from raw scene names. It tracks
 * per-world progress through nextOpenMapIndex and totalStars, and it unlocks worlds by total star
 * count. Other static helpers look maps up by id or number, reset or grant progress, and apply
 * star power thresholds from JSON. Init must run before any of the lookups, because worlds and
 * allMaps stay null until then.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;
using UnityEngine;

public class NanoWorld {
    public int no;
    public string worldId;
    /// <summary>
    /// -1 means the world is locked; 0 up to maps.Count-1 is the next map to play; maps.Count or
    /// more means every map is won.
    /// </summary>
    public int nextOpenMapIndex;
    public int totalStars;
    public int starsNeededToUnlock;

    /// <summary>
    /// These two worlds are never added to worlds, so unlocking, TotalStars and the number-based
    /// lookups on worlds leave them out.
    /// </summary>
    public static NanoWorld warpWorld;
    public static NanoWorld multiplayerWorld;
    public static List<NanoOtherPlayer> otherPlayersInTheEnd;

    public NanoWorld(int no, string id) {
        this.no = no;
        worldId = id;
        maps = new List<NanoLevelMap>();
    }

    public List<NanoLevelMap> maps { get; private set; }

    public static List<NanoWorld> worlds { get; private set; }
    public static List<NanoLevelMap> allMaps { get; private set; }
    public static int lastTrainingMapNo { get; private set; }
    public static int lastMapNo { get; private set; }

    public string Name() {
        string key = "planet." + worldId;
        if (LS.HasKey(key))
            return LS.Get(key);
        return LS.Format("planet.noname_X", no);
    }

    public bool HasMapsToUnlock() {
        return nextOpenMapIndex < maps.Count;
    }

    public int MapNo(NanoLevelMap map) {
        // A map not in this world gives 0, the same value as the first map.
        return Mathf.Max(0, maps.FindIndex(m => m == map));
    }

    public int MaxStars() {
        // Each map can give one star plus one per bonus building.
        return maps.Count * (Config.MetaBalance.maxBonusBuildings + 1);
    }

    public int FirstMapNo() {
        return maps[0].no;
    }

    public int LastMapNo() {
        return maps[maps.Count - 1].no;
    }

    public bool IsOpen() {
        return nextOpenMapIndex >= 0;
    }

    public bool IsLast() {
        return this == PUtils.Last(worlds);
    }

    public bool IsTraining() {
        return no == 0;
    }

    public NanoWorld Next() {
        // This indexes worlds by no, which works because Init numbers regular worlds by their list
        // position.
        return IsLast() ? null : worlds[no + 1];
    }

    public bool IsLastMap(NanoLevelMap lmap) {
        return lmap == PUtils.Last(maps);
    }

    public bool IsAllMapsWon() {
        return nextOpenMapIndex >= maps.Count;
    }

    public NanoLevelMap LastOpenMap() {
        // The clamp maps a locked world (-1) to its first map and a fully won world to its last
        // map.
        return maps[Mathf.Clamp(nextOpenMapIndex, 0, maps.Count - 1)];
    }

    /// <summary>
    /// Can be called more than once. The lists are created only on the first call, and later calls
    /// append to them, numbering on from the worlds and maps already there.
    /// </summary>
    public static void Init(NanoMeta.MapRawData[] rawMaps) {
        if (worlds == null) {
            worlds = new List<NanoWorld>();
            allMaps = new List<NanoLevelMap>();
        }

        // A repeated call continues world numbers and map numbers from where the last call
        // stopped; on the first call lastMapNo is 0, so regular maps start at 1.
        int worldNo = worlds.Count;
        int mapNo = lastMapNo + 1;
        for (int i = 0; i < rawMaps.Length; i++) {
            string sceneAndMap = rawMaps[i].worldAndMapSceneName; // hub_day:hot_sands_galley
            int colon = sceneAndMap.IndexOf(':');
            string sceneName = sceneAndMap.Substring(0, colon);
            string mapName = sceneAndMap.Substring(colon + 1);
            // The world name is the text after the first underscore at position 6 or later of the
            // scene part; if there is none, the whole scene part is used.
            string worldName = sceneName.Substring(sceneName.IndexOf('_', 6) + 1);

            NanoLevelMap lmap;
            if (worldName == "warp") {
                if (warpWorld == null)
                    warpWorld = new NanoWorld(Config.Map.WARP_WORLD_NO, worldName);
                // Warp and multiplayer maps are numbered by their position in their own world and
                // do not advance mapNo.
                lmap = new NanoLevelMap(mapName, warpWorld.maps.Count, warpWorld, NanoLevelMap.Type.warp);
                warpWorld.maps.Add(lmap);
            } else if (worldName == "multiplayer") {
                if (multiplayerWorld == null)
                    multiplayerWorld = new NanoWorld(Config.Map.MULTI_WORLD_NO, worldName);
                lmap = new NanoLevelMap(mapName, multiplayerWorld.maps.Count, multiplayerWorld, NanoLevelMap.Type.multiplayer);
                multiplayerWorld.maps.Add(lmap);
            } else {
                NanoWorld world = WorldById(worldName);
                if (world == null) {
                    // This runs when the second regular world is created, so mapNo-1 is the last
                    // map of the training world. For example, if that world holds maps 1 to 5, the
                    // next world starts at 6 and lastTrainingMapNo becomes 5.
                    if (worldNo == 1)
                        lastTrainingMapNo = mapNo - 1; // first map of world #2
                    world = new NanoWorld(worldNo, worldName);
                    world.starsNeededToUnlock = Config.MetaBalance.StarLockLimit(worldNo, mapNo, lastTrainingMapNo);
                    worldNo++;
                    worlds.Add(world);
                }
                lmap = new NanoLevelMap(mapName, mapNo++, world);
                world.maps.Add(lmap);
            }

            allMaps.Add(lmap);
        }

        lastMapNo = mapNo - 1;
        // Achievements are set up only after every map is listed and lastMapNo is final.
        Achievement.InitByStarmap();
    }

    public static NanoWorld WorldById(string id) {
        return worlds.Find(a => a.worldId == id);
    }

    public static NanoWorld TrainingWorld() {
        return worlds[0];
    }

    public static void ResetProgress() {
        for (int w = 0; w < worlds.Count; w++) {
            NanoWorld world = worlds[w];
            world.totalStars = 0;
            // After a reset, only the training world is open, at its first map.
            world.nextOpenMapIndex = w > 0 ? -1 : 0;
            for (int m = 0; m < world.maps.Count; m++) {
                NanoLevelMap lmap = world.maps[m];
                lmap.stars = 0;
            }
        }
    }

    public static void MarkTrainingMapsAsPassed() {
        NanoWorld training = TrainingWorld();
        for (int i = 0; i < training.maps.Count; i++)
            training.maps[i].UpdateStars(1);
    }

    public static void UnlockMapsUntil(int mapNo) {
        for (int i = 0; i < allMaps.Count; i++) {
            NanoLevelMap lmap = allMaps[i];
            // Example with mapNo 20: non-training maps 1 to 5 get 3 stars, maps 6 to 17 get 2, and
            // maps 18 and 19 get 1. Training maps always get 1, and map 20 and higher are
            // untouched. UpdateStars never lowers existing stars.
            if (lmap.no > 0 && lmap.no < mapNo) {
                int stars = 1;
                if (lmap.IsTraining())
                    stars = 1;
                else if (lmap.no <= mapNo - 15)
                    stars = 3;
                else if (lmap.no <= mapNo - 3)
                    stars = 2;
                lmap.UpdateStars(stars);
            }
        }
    }

    public static int UpdateUnlocking() {
        int stars = TotalStars();
        for (int l = 0; l < worlds.Count; l++) {
            NanoWorld world = worlds[l];
            // A locked world opens once the star total reaches its threshold and the previous
            // world's last map has at least one star; the first world needs only the threshold.
            if (world.nextOpenMapIndex < 0 && stars >= world.starsNeededToUnlock) {
                if (l == 0 || PUtils.Last(worlds[l - 1].maps).stars > 0)
                    world.nextOpenMapIndex = 0;
            }
        }

        return stars;
    }

    public static NanoLevelMap FindMap(string mapId) {
        for (int i = 0; i < allMaps.Count; i++) {
            if (allMaps[i].mapId == mapId)
                return allMaps[i];
        }

        return null;
    }

    public static NanoLevelMap FindMapByNo(int no) {
        for (int i = 0; i < allMaps.Count; i++) {
            if (allMaps[i].no == no)
                return allMaps[i];
        }

        return null;
    }

    public static NanoWorld WorldOfMap(int mapNo) {
        // Numbers past the end resolve to the last map's world; a number matching no map, such as
        // 0, falls back to the first world.
        NanoLevelMap lmap = FindMapByNo(Mathf.Min(mapNo, lastMapNo));
        return lmap != null ? lmap.world : worlds[0];
    }

    public static int HighestOpenWorldNo() {
        for (int i = worlds.Count - 1; i >= 0; i--) {
            if (worlds[i].nextOpenMapIndex >= 0)
                return i;
        }

        return 0;
    }

    public static int TotalStars() {
        int stars = 0;
        for (int w = worlds.Count - 1; w >= 0; w--) {
            NanoWorld world = worlds[w];
            // Every world's totalStars is rebuilt from its maps. The training world is skipped, so
            // its total stays 0 and its stars are not counted.
            world.totalStars = 0;

            if (world.IsTraining())
                continue;

            for (int m = world.maps.Count - 1; m >= 0; m--) {
                NanoLevelMap lmap = world.maps[m];
                stars += lmap.stars;
                world.totalStars += lmap.stars;
            }
        }

        return stars;
    }

    public static int TotalPossibleStars() {
        int training = lastTrainingMapNo;
        int rest = lastMapNo - training;
        int maxStars = Config.MetaBalance.maxBonusBuildings + 1;
        // Training maps count one star each. For example, with 5 training maps, 50 maps in all and
        // 2 bonus buildings, this gives 45*3+5 = 140.
        return rest * maxStars + training;
    }

    public static NanoWorld LocalTestWorld() {
        return new NanoWorld(0, "local test");
    }

    public static void ParseThresholds(JSONObject thresholds) {
        if (thresholds == null)
            return;

        IEnumerator<KeyValuePair<string, JSONValue>> enumerator = thresholds.GetEnumerator();
        while (enumerator.MoveNext()) {
            string mapId = enumerator.Current.Key;
            JSONArray arr = enumerator.Current.Value.Array;
            NanoLevelMap lmap = NanoWorld.FindMap(mapId);
            // Entries for unknown map ids, or with fewer than two numbers, are skipped; the first
            // number is the one-star limit and the second the three-star limit.
            if (lmap != null && arr.Length > 1) {
                lmap.oneStarPowerLimit = (int) arr[0].Number;
                lmap.threeStarPowerLimit = (int) arr[1].Number;
            }
        }
    }
}
