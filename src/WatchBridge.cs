/*
 * Exposes static watch-data calls and Unity callbacks whose bodies are empty, so calling them has
 * no effect.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class WatchBridge : MonoBehaviour {

    public WatchBridge() {
    }

    private void Update() {
    }

    public static void SendWatchData(string key, string json) {}

    public static void UpdateDataInWatch(JSONObject latestSave, JSONObject latestPvpPool) {}

    private void Start() {}
}
