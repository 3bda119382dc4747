using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

/// <summary>
/// The game's client of its backend. Lives in the boot scene, kept across loads: loads the config,
/// then the main scene; logs in, loads the save, keeps the server clock, saves lazily and sends the
/// arena, alliance, name and purchase-check requests. Requests go one at a time, in order; each
/// reply is handed to its callback on the frame after it came. A request that gets no answer is
/// retried until it gets through.
/// </summary>
public class NanoMeta : MonoBehaviour {
	public enum BuildMode {
		development,
		production,
	};

	public class MapRawData {
		public string worldAndMapSceneName;	// "scene:map", the world name inside the scene part
	}

	class Request {
		public string name;
		public JSONObject args;
		public Action<JSONObject> done;
	}

	// the save format NanoPlayerData.SerializeTo writes (its newest version checks)
	static readonly int SAVE_VERSION = 76;
	static readonly float RETRY_DELAY = 2f;
	static readonly int FAILS_BEFORE_ASKING = 3;
	static readonly string PLAYER_ID_KEY = "playerId";

	public static NanoMeta instance;
	public static bool debugLogging = false;
	public static string mapToLoad;		// a map scene opened directly, played offline once all is loaded
	public static bool scenesLoaded;
	public static bool defenseMultiplayer = true;
	public static Helpshift.HelpshiftSdk help;
	static int oddity;

	public BuildMode buildMode = BuildMode.production;
	public HeroVisualList heroVisuals;
	public string bundleVersion = "1.0";
	public bool debugMode;
	public bool lazySave;
	public string firstWindow = string.Empty;
	public string fullVersionString { get; private set; }
	public bool singleMapMode { get; private set; }
	public string playerId { get; private set; }
	public string playerAlias { get; private set; }
	public int playerGroup { get; private set; }
	public bool developer { get; private set; }
	public bool hadSaveGame { get; private set; }
	public JSONArray forcedMessage { get; private set; }
	public bool forcedUpdate { get; private set; }
	public HackForSale[] guildHacks { get; private set; }
	public int seasonStartTs { get; private set; }
	public int seasonEndTs { get; private set; }

	string uuid = string.Empty;
	string email = string.Empty;
	bool askEmail;
	JSONArray disabledArenaMaps = new JSONArray();
	JSONObject guildConfig;

	readonly List<Request> queue = new List<Request>();	// the head is the one out
	JSONObject answer;		// the head's reply, handed over next frame
	int failures;
	float retryAt;
	bool temporalOffline;
	bool offline;
	bool saveQueued;

	int serverTime;
	float serverTimeAt;

	bool loading;			// from StartLoading or ReloadSavegame until the save is in use
	bool saveLoaded;		// the save is in, waiting for the game map to be there
	JSONObject savegame;
	int savegameVersion;
	bool ownAllianceAsked;

	void Awake () {
		instance = this;
		DontDestroyOnLoad(gameObject);
		scenesLoaded = false;
		singleMapMode = !string.IsNullOrEmpty(mapToLoad);
		fullVersionString = bundleVersion + " (" + SAVE_VERSION + ")";
		forcedMessage = new JSONArray();
		guildHacks = new HackForSale[0];
		help = new Helpshift.HelpshiftSdk();
		loading = true;
		// The worlds must exist before the main scene resets the player data, so the config comes
		// first and the main scene after it.
		Send("config", new JSONObject(), ConfigLoaded);
	}

	void Update () {
		if (answer != null) {
			Request request = queue[0];
			queue.RemoveAt(0);
			JSONObject reply = answer;
			answer = null;
			if (request.done != null) {
				request.done(reply);
			}
		}
		if (queue.Count > 0) {
			if (!temporalOffline && Time.unscaledTime >= retryAt) {
				Ask(queue[0]);
			}
		} else if (!offline) {
			Idle();
		}
	}

	// Nothing out: use the save once the game map is there, then save and run the windows' backend ops.
	void Idle() {
		if (saveLoaded && scenesLoaded) {
			UseSavegame();
			return;
		}
		NanoMainLoop loop = NanoMainLoop.instance;
		if (loading || loop == null || loop.state != NanoMainLoop.State.running) {
			return;
		}
		if (forcedUpdate) {
			// whatever closes the message, it is shown again
			if (!loop.popups.IsActive(PopupId.motd)) {
				loop.ForcedUpdate();
			}
		} else if (loop.pdata.shouldSerialize) {
			SendSave();
		} else if (loop.alliances.Unlocked() && !ownAllianceAsked) {
			ownAllianceAsked = true;
			GetAllianceData(null);
		} else {
			bool sent = loop.alliances.Unlocked() && loop.alliances.RunPriorityBackendOp();
			if (!sent && loop.pvp.Unlocked()) {
				sent = loop.pvp.RunBackendOp();
			}
			if (!sent && loop.alliances.Unlocked()) {
				loop.alliances.RunBackendOp();
			}
		}
	}

	#region Requests
	void Send(string name, JSONObject args, Action<JSONObject> done) {
		if (offline) {
			return;
		}
		queue.Add(new Request { name = name, args = args, done = done });
	}

	static JSONObject Args(string key, JSONValue value) {
		JSONObject args = new JSONObject();
		args.Add(key, value);
		return args;
	}

	// The backend's reply, or null when the request failed there.
	JSONObject Handle(string name, JSONObject args) {
		args.Add("playerId", playerId ?? string.Empty);
		try {
			return NanoServer.Backend.Handle(name, args);
		} catch (Exception e) {
			if (debugLogging) Debug.LogWarning("Backend request " + name + " failed: " + e.Message);
			return null;
		}
	}

	void Ask(Request request) {
		JSONObject reply = Handle(request.name, request.name == "save" ? SaveArgs() : request.args);
		if (reply == null || reply.ContainsKey("error")) {
			Failed(request, reply);
			return;
		}
		serverTime = reply.GetInt("time");
		serverTimeAt = Time.unscaledTime;
		failures = 0;
		answer = reply;
	}

	// The request stays first and is tried again; after a few tries the player is asked to reconnect.
	void Failed(Request request, JSONObject reply) {
		failures++;
		retryAt = Time.unscaledTime + RETRY_DELAY;
		if (debugLogging) Debug.Log("Request " + request.name + " got no answer (" + failures + "): " + reply);
		NanoMainLoop loop = NanoMainLoop.instance;
		if (loop == null) {
			return;
		}
		loop.ServerConnectionFailed();
		if (failures >= FAILS_BEFORE_ASKING && !temporalOffline) {
			SetTemporalOfflineActive(true);
			ClickToReconnectPopup.Activate(LS.Get("w.generic.title.error"), LS.Get("w.generic.text.error"));
		}
	}

	public bool Busy() {
		return queue.Count > 0 || LoadingInitialData();
	}

	public bool SynchronousProcessing() {
		return LoadingInitialData() || (failures > 0 && !offline);
	}

	public void SetTemporalOfflineActive(bool active) {
		temporalOffline = active;
		if (!active) {
			retryAt = 0f;
		}
	}

	public string CommStateString() {
		if (offline) return "offline";
		if (temporalOffline) return "waiting to reconnect";
		if (failures > 0) return "retrying " + queue[0].name + " (" + failures + ")";
		if (queue.Count > 0) return "sending " + queue[0].name;
		return loading ? "loading" : "idle";
	}

	public int ServerTimeNow() {
		if (serverTime == 0) {
			return offline ? (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() : 0;
		}
		return serverTime + (int)(Time.unscaledTime - serverTimeAt);
	}
	#endregion

	#region Start-up, save and offline
	void ConfigLoaded(JSONObject reply) {
		// NanoWorld.Init adds to the worlds it has, so they are made once per run.
		if (NanoWorld.worlds == null) {
			JSONArray maps = reply.GetArray("maps");
			MapRawData[] raw = new MapRawData[maps.Length];
			for (int i = 0; i < maps.Length; i++) {
				raw[i] = new MapRawData { worldAndMapSceneName = maps[i].Str };
			}
			NanoWorld.Init(raw);
		}
		NanoWorld.ParseThresholds(reply.GetObject("thresholds"));
		StoreHub.instance.ProductDefinitionsReceived(reply.GetArray("products"));
		guildConfig = reply.GetObject("guildConfig");
		JSONArray hacks = reply.GetArray("guildHacks");
		guildHacks = new HackForSale[hacks.Length];
		for (int i = 0; i < hacks.Length; i++) {
			guildHacks[i] = new HackForSale(hacks[i].Obj);
		}
		seasonStartTs = reply.GetInt("seasonStart");
		seasonEndTs = reply.GetInt("seasonEnd");
		JSONObject motd = reply.GetObject("motd");
		forcedMessage = motd.GetArray("message");
		forcedUpdate = motd.GetBoolean("forcedUpdate");
		firstWindow = motd.GetString("firstWindow");
		disabledArenaMaps = reply.GetArray("disabledArenaMaps");
		askEmail = reply.GetBoolean("askEmail");
		if (debugLogging) Debug.Log("Config in: " + NanoWorld.allMaps.Count + " maps, season ends " + seasonEndTs);
		Application.LoadLevel("nano-main");
	}

	public void StartLoading() {
		loading = true;
		Login();
	}

	// The player number is kept on the device; a new player gets one from the backend.
	void Login() {
		int stored = PlayerPrefs.GetInt(PLAYER_ID_KEY, 0);
		playerId = stored > 0 ? stored.ToString() : string.Empty;
		Send("login", new JSONObject(), LoggedIn);
	}

	void LoggedIn(JSONObject reply) {
		playerId = reply.GetString("playerId");
		PlayerPrefs.SetInt(PLAYER_ID_KEY, int.Parse(playerId));
		PlayerPrefs.Save();
		uuid = reply.GetString("uuid");
		playerAlias = reply.GetString("playerAlias");
		email = reply.GetString("email");
		playerGroup = reply.GetInt("group");
		developer = reply.GetBoolean("developer");
		if (debugLogging) Debug.Log("Logged in as " + playerId + " '" + playerAlias + "'");
		Send("load", new JSONObject(), SaveLoaded);
	}

	void SaveLoaded(JSONObject reply) {
		savegame = reply.GetObject("save");
		savegameVersion = reply.GetInt("version");
		saveLoaded = true;
	}

	// After the game map reset the player data: the save, or a fresh start for a new player.
	void UseSavegame() {
		NanoMainLoop loop = NanoMainLoop.instance;
		saveLoaded = false;
		hadSaveGame = savegame != null;
		loop.alliances.ParseConfig(guildConfig);
		if (hadSaveGame) {
			loop.pdata.DeserializeFrom(savegame, savegameVersion);
		} else {
			loop.pdata.DoReset();
			loop.AssetDownloadStartedForNewPlayer();
		}
		if (debugLogging) Debug.Log(hadSaveGame ? "Save in use, version " + savegameVersion : "New player");
		savegame = null;
		ownAllianceAsked = false;
		loading = false;
	}

	public bool LoadingInitialData() {
		return loading && !offline;
	}

	public void ReloadSavegame(bool alsoLogin) {
		loading = true;
		if (alsoLogin) {
			Login();
		} else {
			Send("load", new JSONObject(), SaveLoaded);
		}
	}

	public void TriggerLazySave() {
		NanoMainLoop loop = NanoMainLoop.instance;
		if (!offline && !loading && loop != null) {
			SendSave();
		}
	}

	// The save is written when the request goes out, so it holds the latest data.
	void SendSave() {
		lazySave = false;
		if (!saveQueued) {
			saveQueued = true;
			Send("save", null, SaveStored);
		}
	}

	JSONObject SaveArgs() {
		NanoPlayerData pdata = NanoMainLoop.instance.pdata;
		JSONObject save = new JSONObject();
		pdata.SerializeTo(save);
		// what other players see of this one
		JSONObject stats = new JSONObject();
		stats.Add("lastOpenMapNo", pdata.lastOpenMapNo);
		stats.Add("totalStars", pdata.totalStarmapStars);
		stats.Add("teamLevel", pdata.PlayerLevel());
		stats.Add("warpBestResult", pdata.warpBestResult);
		stats.Add("pvpTrophies", pdata.pvpTrophies);
		stats.Add("pvpRank", pdata.pvpRank);
		JSONObject args = new JSONObject();
		args.Add("version", SAVE_VERSION);
		args.Add("save", save);
		args.Add("stats", stats);
		args.Add("oddity", oddity);
		return args;
	}

	void SaveStored(JSONObject reply) {
		saveQueued = false;
		oddity = 0;
		NanoMainLoop.instance.pdata.shouldSerialize = false;
		if (debugLogging) Debug.Log("Save stored");
	}

	public bool IsSyncingSave() {
		return saveQueued;
	}

	// Progress starts anew: the backend drops the save and defense, and the fresh data is saved.
	public void ResetMeta() {
		hadSaveGame = false;
		firstWindow = string.Empty;
		ownAllianceAsked = false;
		Send("reset", new JSONObject(), null);
		lazySave = true;
	}

	public void StartOfflineMode() {
		offline = true;
		debugMode = true;
		queue.Clear();
		answer = null;
		failures = 0;
		saveQueued = false;
	}

	public bool InOfflineMode() {
		return offline;
	}

	public bool HasMotd() {
		return forcedUpdate || forcedMessage.Length > 2;
	}

	public bool DevelopmentBuild() {
		return buildMode != BuildMode.production;
	}

	public bool DeveloperOptions() {
		return DevelopmentBuild() || developer;
	}

	// Reported with the next save: true for a token mismatch, false for a lesser one.
	public static void MarkOddity(bool tokenMismatch) {
		oddity = Math.Max(oddity, tokenMismatch ? 2 : 1);
		if (debugLogging) Debug.LogWarning("Oddity marked, tokens: " + tokenMismatch);
	}
	#endregion

	#region Identity and support
	public string betaEmail {
		get { return email; }
		set {
			email = value;
			Send("email", Args("email", value), null);
		}
	}

	public bool NeedToSetEmail() {
		return askEmail && string.IsNullOrEmpty(email);
	}

	public bool BadAlias() {
		return string.IsNullOrEmpty(playerAlias);
	}

	// Asked at once, as the avatar editor decides on the spot; unknown counts as free (UpdateAlias
	// then keeps the backend's alias).
	public bool NameTaken(string alias) {
		JSONObject reply = Handle("aliasTaken", Args("alias", alias));
		return reply != null && reply.GetBoolean("taken");
	}

	public void UpdateAlias(string alias) {
		playerAlias = alias;
		Send("alias", Args("alias", alias), reply => playerAlias = reply.GetString("alias"));
	}

	// The player's unique id from the backend (playerId is its short number).
	public string MyIdentifier() {
		return uuid;
	}

	public bool HasHelpshift() {
		return help != null;
	}

	public void InitHelpshiftPush(bool enable) {
		if (debugLogging) Debug.Log("Helpshift push notifications " + (enable ? "on" : "off"));
	}

	public void InitNotifications() {
		if (debugLogging) Debug.Log("Notifications: no push service here, none scheduled");
	}

	public void VerifyIAP(UniTransaction transaction, ProductDefinition pd, Action<UniTransaction, string> callback) {
		if (offline) {
			callback(transaction, StoreHub.retryReply);
			return;
		}
		JSONObject args = Args("orderId", transaction.TransactionId());
		args.Add("productId", pd.productId);
		args.Add("receipt", transaction.Base64Receipt());
		Send("verifyPurchase", args, reply => callback(transaction, reply.GetString("code")));
	}
	#endregion

	#region Arena
	public void LoadPool(bool join) {
		Send("pool", Args("join", join), reply => NanoMainLoop.instance.pvp.PoolLoaded(reply, join));
	}

	public void LoadDefense(string pid = null) {
		Send("defense", Args("of", pid ?? string.Empty), reply => NanoMainLoop.instance.pvp.DefenseLoadDone(reply.GetObject("defense"), pid));
	}

	public void SaveDefense(JSONObject ownSavedDefenseJson) {
		Send("saveDefense", Args("defense", ownSavedDefenseJson), reply => NanoMainLoop.instance.pvp.DefenseSaveDone(reply.GetBoolean("ok")));
	}

	// Reported once the backend has it, whatever it made of it.
	public void ReportMatch(PlayerDefense match) {
		JSONObject args = Args("defenderId", match.defender.pid);
		args.Add("result", match.lastResult);
		args.Add("attackerTrophyMod", match.lastAttackerTrophyMod);
		args.Add("defenderTrophyMod", match.lastDefenderTrophyMod);
		args.Add("replay", match.replayJson);
		args.Add("revengeToMatchId", match.revengeToMatchId ?? string.Empty);
		Send("reportMatch", args, reply => match.lastReported = true);
	}

	public void MarkSeen(JSONArray markAsSeen) {
		Send("markSeen", Args("matchIds", markAsSeen), reply => NanoMainLoop.instance.pvp.MarkAsSeenDone());
	}

	public void LoadHistory() {
		Send("history", new JSONObject(), reply => NanoMainLoop.instance.pvp.ParseHistory(reply.GetArray("matches")));
	}

	public void FindMatch() {
		Send("findMatch", new JSONObject(), reply => NanoMainLoop.instance.pvp.ParseMatches(reply.GetArray("matches")));
	}

	public void GetReplay(MultiplayerHistoryMatch match) {
		Send("replay", Args("replayId", match.replayId ?? string.Empty), reply => NanoMainLoop.instance.pvp.ReplayLoaded(match, reply.GetObject("replay")));
	}

	public bool ArenaMapDisabled(string mapId) {
		for (int i = 0; i < disabledArenaMaps.Length; i++) {
			if (disabledArenaMaps[i].Str == mapId) {
				return true;
			}
		}
		return false;
	}
	#endregion

	#region Alliances
	public void GetAllianceData(Alliance allianceToFill) {
		Send("guild", Args("guildId", allianceToFill != null ? allianceToFill.guildId : string.Empty), reply => NanoMainLoop.instance.alliances.AllianceLoaded(reply, allianceToFill));
	}

	public void CreateAlliance(Alliance allianceToCreate) {
		JSONObject args = Args("name", allianceToCreate.name);
		args.Add("minLevel", allianceToCreate.minLevelToJoin);
		args.Add("description", allianceToCreate.description);
		Send("guildCreate", args, reply => NanoMainLoop.instance.alliances.CreateAllianceDone(reply));
	}

	public void JoinAlliance(string guildId) {
		Send("guildJoin", Args("guildId", guildId), reply => NanoMainLoop.instance.alliances.JoinAllianceDone(reply));
	}

	public void EditAlliance(Alliance my) {
		JSONObject args = Args("description", my.description);
		args.Add("minLevel", my.minLevelToJoin);
		Send("guildEdit", args, reply => NanoMainLoop.instance.alliances.EditAllianceDone(reply));
	}

	public void CheckName(string nameChecked) {
		Send("guildNameCheck", Args("name", nameChecked), reply => NanoMainLoop.instance.alliances.NameCheckDone(nameChecked, reply));
	}

	public void SearchAlliances(string searchPattern) {
		Send("guildSearch", Args("pattern", searchPattern), reply => NanoMainLoop.instance.alliances.SearchAlliancesDone(searchPattern, reply));
	}

	public void LeaveAlliance() {
		Send("guildLeave", new JSONObject(), reply => NanoMainLoop.instance.alliances.LeaveAllianceDone(!reply.ContainsKey("fail")));
	}

	// Done once the backend has handled it: a refused op is dropped, and the reload that follows
	// shows the alliance as it is.
	public void AllianceMemberOp(MemberOp op) {
		JSONObject args = Args("op", op.op.ToString());
		args.Add("subjectId", op.player.pid);
		Send("guildMember", args, reply => NanoMainLoop.instance.alliances.MemberOpDone(op, true));
	}

	public void DonateHacks(DonateOp op) {
		JSONObject args = Args("partNo", op.hackPartNo);
		args.Add("amount", op.amount);
		Send("guildDonate", args, reply => NanoMainLoop.instance.alliances.DonateHacksDone(reply, op));
	}

	public void GetLeaderboard(int count) {
		Send("guildLeaderboard", Args("count", count), reply => NanoMainLoop.instance.alliances.GetLeaderboardDone(reply));
	}
	#endregion
}
