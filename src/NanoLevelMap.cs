/*
 * Models one playable map: it derives the map's id and number from its scene name and position,
 * and reports its threat, reward tier, star thresholds and farming eligibility. Warp and
 * multiplayer maps share the class with normal maps, but they get their own numbering and a fixed
 * threat. UpdateStars is the only method here that writes back to the owning NanoWorld, raising
 * its star total and its next open map index.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class NanoLevelMap {
    public enum Type {
        normal, warp, multiplayer
    }

    public Type mtype;
    public string sceneName;
    public string mapId;
    string nameId;
    public NanoWorld world;
    public int indexInWorld;
    public int no;
    public int stars;
    int virtualThreat;
    public int oneStarPowerLimit;
    public int threeStarPowerLimit;
    public int pvpWorldForRank;
    public List<NanoOtherPlayer> otherPlayers;

    public NanoLevelMap(string sceneName, int nro, NanoWorld world, Type type = Type.normal) {
        this.sceneName = sceneName;
        // The id is the text after the first underscore found at position 4 or later; if there is
        // none, IndexOf gives -1 and the whole scene name is used.
        mapId = sceneName.Substring(sceneName.IndexOf('_', 4) + 1); // map_snow_harbor
        nameId = string.Format("map.{0}", mapId);

        mtype = type;
        this.world = world;
        if (type != Type.normal) {
            // Special maps number from a config base plus nro, while indexInWorld keeps the plain
            // position; Threat reports virtualThreat for them instead of the number.
            no = nro + (type == Type.multiplayer ? Config.Map.FIRST_MULTI_MAP : Config.Map.FIRST_WARP_MAP);
            indexInWorld = nro;
            virtualThreat = 50;
            if (type == Type.multiplayer) {
                // World2-Sky2-_XXX, parse world
                pvpWorldForRank = int.Parse(sceneName.Substring(5, 1));
            }
        } else {
            no = nro;
            // The index is the world's map count before this map is added, so the caller must add
            // the map to world.maps right after constructing it, as NanoWorld.Init does.
            indexInWorld = world.maps.Count;
        }
    }

    public int RedPowerThreshold() {
        return oneStarPowerLimit;
    }

    public int GreenPowerThreshold() {
        return threeStarPowerLimit;
    }

    public int Threat() {
        return IsSpecial() ? virtualThreat : no;
    }

    public int RewardTier() {
        return IsSpecial() ? 1 : world.no + 1;
    }

    public bool CanFarm() {
        if (IsSpecial())
            return false;

        // Training maps count as farmable with any star, later maps only with all three.
        return no <= NanoWorld.lastTrainingMapNo ? stars > 0 : stars == 3;
    }

    public string Name() {
        if (LS.HasKey(nameId))
            return LS.Get(nameId);

        return mapId.Replace('_', ' ');
    }

    public bool IsSpecial() {
        return mtype != Type.normal;
    }

    public bool IsMultiplayer() {
        return mtype == Type.multiplayer;
    }

    public bool IsTraining() {
        return !IsSpecial() && no <= NanoWorld.lastTrainingMapNo;
    }

    public bool IsLast() {
        return indexInWorld == world.maps.Count - 1;
    }

    /// <summary>
    /// Stars only ever rise. For example, going from 1 to 3 adds 2 to world.totalStars and opens
    /// the map after this one if it is not open yet.
    /// </summary>
    public bool UpdateStars(int newStars) {
        if (newStars > stars) {
            world.totalStars += newStars - stars;
            stars = newStars;
            if (world.nextOpenMapIndex <= indexInWorld)
                world.nextOpenMapIndex = indexInWorld + 1;

            return true;
        }

        return false;
    }

    public static NanoLevelMap LocalTestMap(MapRoot mapRoot) {
        NanoWorld dummyWorld = NanoWorld.LocalTestWorld();
        int mapNo = mapRoot.mapNoForTesting;
        // Editor testing falls back to map number 100 when none is set.
        if (mapNo < 1)
            mapNo = 100;
        return new NanoLevelMap("editor-test", mapNo, dummyWorld, Type.normal);
    }
}
