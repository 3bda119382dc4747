// Stand-in for the game's backend (its server): one in-process entry, Backend.Handle(request, args), that
// answers from the players, saves, defenses, match history, replays, alliances and purchases it keeps as
// JSON files in the data folder, from the config in Data/ServerConfig.json, and with the time from the clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Boomlagoon.JSON;
using UnityEngine;

namespace NanoServer
{
	public static partial class Backend
	{
		/// <summary>Test hook: while set, every request goes unanswered, as if the server were unreachable.</summary>
		public static bool Unreachable;

		/// <summary>
		/// Answers one request of the player named by args["playerId"] (login and config need none).
		/// Every reply carries "time", the server clock in seconds; null means no answer came.
		/// </summary>
		public static JSONObject Handle(string request, JSONObject args)
		{
			if (Unreachable)
				return null;
			config = null;
			JsonObject a = JsonNode.Parse(args != null ? args.ToString() : "{}").AsObject();
			JsonObject players = Read("players");
			string pid = Str(a, "playerId");
			bool anonymous = request == "login" || request == "config";
			JsonObject me = anonymous ? null : players[pid] as JsonObject;
			JsonObject reply;
			if (!anonymous && me == null)
				reply = new JsonObject { ["error"] = "unknown player" };
			else
				reply = Answer(request, a, players, pid, me);
			reply["time"] = Now();
			return JSONObject.Parse(reply.ToJsonString());
		}

		static JsonObject Answer(string request, JsonObject a, JsonObject players, string pid, JsonObject me)
		{
			switch (request) {
			case "login": return Login(players, pid);
			case "config": return Config();
			case "load": return Read("save-" + pid);
			case "save": return Save(a, players, pid, me);
			case "reset": return ResetPlayer(pid);
			case "alias": return SetAlias(a, players, pid, me);
			case "aliasTaken": return new JsonObject { ["taken"] = AliasTaken(players, Str(a, "alias"), pid) };
			case "email": me["email"] = Str(a, "email"); Write("players", players); return Ok();
			case "verifyPurchase": return VerifyPurchase(a, pid);
			case "pool": return Pool(a, players, pid, me);
			case "defense": return Defense(a, players, pid);
			case "saveDefense": return SaveDefense(a, pid);
			case "reportMatch": return ReportMatch(a, players, pid, me);
			case "markSeen": return MarkSeen(a, pid);
			case "history": return History(players, pid);
			case "findMatch": return FindMatch(players, pid, me);
			case "replay": return Replay(a);
			case "guild": return Guild(a, players, pid, me);
			case "guildCreate": return GuildCreate(a, players, pid, me);
			case "guildJoin": return GuildJoin(a, players, pid, me);
			case "guildEdit": return GuildEdit(a, players, pid, me);
			case "guildNameCheck": return NameFree(Read("guilds"), Str(a, "name")) ? new JsonObject() : Fail(610);
			case "guildSearch": return GuildSearch(a, players, me);
			case "guildLeave": return GuildLeave(players, pid, me);
			case "guildMember": return GuildMember(a, players, pid, me);
			case "guildDonate": return GuildDonate(a, players, pid, me);
			case "guildLeaderboard": return GuildLeaderboard(a, players, me);
			}
			return new JsonObject { ["error"] = "unknown request " + request };
		}

		#region Players and saves
		static JsonObject Login(JsonObject players, string pid)
		{
			JsonObject me = players[pid] as JsonObject;
			if (me == null) {
				pid = (players.Count + 1).ToString();
				me = new JsonObject {
					["uuid"] = Guid.NewGuid().ToString(),
					["alias"] = string.Empty,
					["email"] = string.Empty,
					["group"] = players.Count % 2,
					["developer"] = false,
					["created"] = Now(),
					["stats"] = new JsonObject()
				};
				players[pid] = me;
				Write("players", players);
			}
			return new JsonObject {
				["playerId"] = pid,
				["uuid"] = Str(me, "uuid"),
				["playerAlias"] = Str(me, "alias"),
				["email"] = Str(me, "email"),
				["group"] = Int(me, "group"),
				["developer"] = Bool(me, "developer")
			};
		}

		static JsonObject Config()
		{
			JsonObject cfg = ServerConfig();
			var maps = new JsonArray();
			foreach (JsonNode world in cfg["worlds"].AsArray()) {
				foreach (JsonNode map in world["maps"].AsArray())
					maps.Add(Str(world, "scene") + ":" + map.GetValue<string>());
			}
			int start, end;
			Season(out start, out end);
			return new JsonObject {
				["maps"] = maps,
				["thresholds"] = cfg["thresholds"].DeepClone(),
				["products"] = cfg["products"].DeepClone(),
				["guildConfig"] = cfg["guildConfig"].DeepClone(),
				["guildHacks"] = cfg["guildHacks"].DeepClone(),
				["seasonStart"] = start,
				["seasonEnd"] = end,
				["motd"] = cfg["motd"].DeepClone(),
				["disabledArenaMaps"] = cfg["disabledArenaMaps"].DeepClone(),
				["askEmail"] = Bool(cfg, "askEmail")
			};
		}

		/// <summary>Keeps the save with its format version, and the player's figures that others see.</summary>
		static JsonObject Save(JsonObject a, JsonObject players, string pid, JsonObject me)
		{
			if (!(a["save"] is JsonObject))
				return new JsonObject { ["error"] = "no save" };
			Write("save-" + pid, new JsonObject { ["version"] = Int(a, "version"), ["save"] = a["save"].DeepClone() });
			if (a["stats"] is JsonObject)
				me["stats"] = a["stats"].DeepClone();
			if (Int(a, "oddity") > 0)
				me["oddities"] = Int(me, "oddities") + 1;
			Write("players", players);
			return Ok();
		}

		/// <summary>A progress reset: the save and the arena defense go; the next save starts anew.</summary>
		static JsonObject ResetPlayer(string pid)
		{
			File.Delete(PathOf("save-" + pid));
			JsonObject defenses = Read("defenses");
			if (defenses.Remove(pid))
				Write("defenses", defenses);
			return Ok();
		}

		static JsonObject SetAlias(JsonObject a, JsonObject players, string pid, JsonObject me)
		{
			string alias = Str(a, "alias").Trim();
			if (alias.Length < 2 || alias.Length > 20 || AliasTaken(players, alias, pid))
				return new JsonObject { ["fail"] = 1, ["alias"] = Str(me, "alias") };
			me["alias"] = alias;
			Write("players", players);
			return new JsonObject { ["alias"] = alias };
		}

		static bool AliasTaken(JsonObject players, string alias, string pid)
		{
			foreach (KeyValuePair<string, JsonNode> p in players) {
				if (p.Key != pid && string.Equals(Str(p.Value, "alias"), alias.Trim(), StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		/// <summary>"ok" only for an order the store reports as paid, once; "reused" after that; else "bad".</summary>
		static JsonObject VerifyPurchase(JsonObject a, string pid)
		{
			string orderId = Str(a, "orderId");
			JsonObject used = Read("purchases");
			string code = "bad";
			if (used.ContainsKey(orderId)) {
				code = "reused";
			} else if (Prime31.GoogleIAB.IsPaidOrder(orderId)) {
				code = "ok";
				used[orderId] = new JsonObject { ["playerId"] = pid, ["productId"] = Str(a, "productId"), ["when"] = Now() };
				Write("purchases", used);
			}
			return new JsonObject { ["code"] = code };
		}

		/// <summary>What other players see of one player.</summary>
		static JsonObject SubState(JsonObject players, string pid)
		{
			JsonNode player = players[pid];
			JsonNode stats = player != null ? player["stats"] : null;
			return new JsonObject {
				["playerId"] = pid,
				["playerAlias"] = Str(player, "alias"),
				["lastOpenMapNo"] = Int(stats, "lastOpenMapNo"),
				["totalStars"] = Int(stats, "totalStars"),
				["teamLevel"] = Int(stats, "teamLevel"),
				["warpBestResult"] = Int(stats, "warpBestResult"),
				["pvpTrophies"] = Int(stats, "pvpTrophies"),
				["pvpRank"] = Int(stats, "pvpRank")
			};
		}
		#endregion

		#region Config, clock and files
		// Read once per request (Handle clears it), so a change to the file counts from the next request.
		static JsonObject config;

		static JsonObject ServerConfig()
		{
			if (config == null) {
				string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "ServerConfig.json"));
				config = JsonNode.Parse(text, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
			}
			return config;
		}

		// The game's unscaled time at this process's last reading of the clock (an earlier time means
		// the game started anew), and the file that keeps it.
		static float clockReadAt = -1f;
		static string clockFile;

		static Backend()
		{
			// Where the clock stands when the player ends is kept for its next start.
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => {
				if (clockFile != null && File.Exists(clockFile))
					Clock(clockFile);
			};
		}

		static int Now()
		{
			return (int)Clock(PathOf("clock"));
		}

		/// <summary>
		/// The clock runs with the game's unscaled time as the player runs it, and never steps back: a
		/// new start goes on from the later of the wall clock and where the clock last stood.
		/// </summary>
		static double Clock(string path)
		{
			JsonObject clock = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
			float at = Time.unscaledTime;
			double last = clock["time"] != null ? (double)clock["time"] : 0;
			double now = clockReadAt >= 0 && at >= clockReadAt && clock["at"] != null
				? last + at - (double)clock["at"]
				: Math.Max(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), last);
			clockReadAt = at;
			clockFile = path;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, new JsonObject { ["time"] = now, ["at"] = at }.ToJsonString());
			return now;
		}

		/// <summary>Seasons follow each other from the config's epoch, each the config's length in days.</summary>
		static void Season(out int start, out int end)
		{
			JsonNode season = ServerConfig()["season"];
			int epoch = Int(season, "epoch");
			int length = Int(season, "days") * 24 * 60 * 60;
			start = epoch + (Now() - epoch) / length * length;
			end = start + length;
		}

		static string PathOf(string file)
		{
			return Path.Combine(EnginePlayer.DataFolder, "server", file + ".json");
		}

		static JsonObject Read(string file)
		{
			string path = PathOf(file);
			return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
		}

		static void Write(string file, JsonNode node)
		{
			string path = PathOf(file);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, node.ToJsonString());
		}

		static JsonObject Ok()
		{
			return new JsonObject { ["ok"] = true };
		}

		static JsonObject Fail(int code)
		{
			return new JsonObject { ["fail"] = code };
		}

		static string Str(JsonNode obj, string key)
		{
			JsonNode node = obj != null ? obj[key] : null;
			return node != null && node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : string.Empty;
		}

		static int Int(JsonNode obj, string key)
		{
			return Num(obj != null ? obj[key] : null);
		}

		static int Num(JsonNode node)
		{
			if (node == null || node.GetValueKind() != JsonValueKind.Number)
				return 0;
			return (int)double.Parse(node.ToJsonString(), CultureInfo.InvariantCulture);
		}

		static bool Bool(JsonNode obj, string key)
		{
			JsonNode node = obj != null ? obj[key] : null;
			return node != null && node.GetValueKind() == JsonValueKind.True;
		}
		#endregion
	}
}
