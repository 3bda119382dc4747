// Stand-in for the game's backend (its server): the arena. Season pools of players by rank, each
// player's saved defense, the matches played against it (with their replays), and opponents to attack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace NanoServer
{
	public static partial class Backend
	{
		const int PoolSize = 30;
		const int HistoryLength = 30;
		const int MatchesOffered = 10;

		/// <summary>
		/// The player's latest pool, even once its season is over; with join, a pool of this season for the
		/// player's rank (a new one when all are full).
		/// </summary>
		static JsonObject Pool(JsonObject a, JsonObject players, string pid, JsonObject me)
		{
			JsonObject pools = Read("pools");
			string poolId = Str(me, "poolId");
			JsonObject pool = pools[poolId] as JsonObject;
			if (Bool(a, "join") && (pool == null || Int(pool, "end") <= Now())) {
				int start, end;
				Season(out start, out end);
				int rank = Math.Max(1, Int(me["stats"], "pvpRank"));
				poolId = pools.Where(p => Int(p.Value, "end") == end && Int(p.Value, "rank") == rank
					&& p.Value["players"].AsObject().Count < PoolSize).Select(p => p.Key).FirstOrDefault();
				if (poolId == null) {
					poolId = "p" + start + "-" + rank + "-" + pools.Count;
					pools[poolId] = new JsonObject { ["end"] = end, ["rank"] = rank, ["players"] = new JsonObject() };
				}
				pool = pools[poolId].AsObject();
				pool["players"][pid] = Math.Max(1, Int(me["stats"], "pvpTrophies"));
				me["poolId"] = poolId;
				Write("pools", pools);
				Write("players", players);
			}
			if (pool == null)
				return new JsonObject();

			var sorted = pool["players"].AsObject().OrderByDescending(p => Num(p.Value)).ToList();
			var list = new JsonArray();
			int myBracket = 2;
			for (int i = 0; i < sorted.Count; i++) {
				int position = i + 1;
				int bracket = position <= Math.Ceiling(sorted.Count * 0.2) ? 0 : position <= Math.Ceiling(sorted.Count * 0.5) ? 1 : 2;
				if (sorted[i].Key == pid)
					myBracket = bracket;
				list.Add(new JsonObject {
					["playerId"] = sorted[i].Key,
					["trophies"] = Num(sorted[i].Value),
					["bracket"] = bracket,
					["position"] = i,	// zero-based: the client shows it plus one
					["playerSubState"] = SubState(players, sorted[i].Key)
				});
			}
			if (Int(pool, "end") <= Now())
				ScoreSeason(players, pid, me, poolId, Int(pool, "rank"), myBracket);
			return new JsonObject { ["poolId"] = poolId, ["end"] = Int(pool, "end"), ["players"] = list };
		}

		/// <summary>Once per ended pool, the player's alliance gets the points for the bracket reached.</summary>
		static void ScoreSeason(JsonObject players, string pid, JsonObject me, string poolId, int rank, int bracket)
		{
			JsonArray scored = me["scoredPools"] as JsonArray;
			if (scored == null)
				me["scoredPools"] = scored = new JsonArray();
			if (scored.Any(s => s.GetValue<string>() == poolId))
				return;
			scored.Add(poolId);
			Write("players", players);
			JsonArray points = ServerConfig()["guildConfig"]["pvpGuildPoints"].AsArray();
			if (rank < points.Count)
				AddGuildPoints(players, pid, me, Num(points[rank][bracket]));
		}

		static JsonObject Defense(JsonObject a, JsonObject players, string pid)
		{
			string of = Str(a, "of");
			if (of.Length == 0)
				of = pid;
			JsonNode defense = Read("defenses")[of];
			if (defense == null)
				return new JsonObject();
			return new JsonObject { ["defense"] = WithPool(defense, players, of) };
		}

		static JsonObject WithPool(JsonNode defense, JsonObject players, string pid)
		{
			JsonObject copy = defense.DeepClone().AsObject();
			string poolId = Str(players[pid], "poolId");
			if (poolId.Length > 0)
				copy["pvpPoolId"] = poolId;
			return copy;
		}

		static JsonObject SaveDefense(JsonObject a, string pid)
		{
			if (!(a["defense"] is JsonObject) || Str(a["defense"], "mapId").Length == 0)
				return new JsonObject { ["ok"] = false };
			JsonObject defenses = Read("defenses");
			defenses[pid] = a["defense"].DeepClone();
			Write("defenses", defenses);
			return Ok();
		}

		/// <summary>
		/// An attack on another player's defense: both pools' trophies change, and the defender's history
		/// gets the match (repeated attacks before the defender has seen it add to the same match).
		/// </summary>
		static JsonObject ReportMatch(JsonObject a, JsonObject players, string pid, JsonObject me)
		{
			string defenderId = Str(a, "defenderId");
			if (defenderId == pid || players[defenderId] == null)
				return new JsonObject { ["ok"] = false };
			JsonObject pools = Read("pools");
			AddTrophies(pools, Str(me, "poolId"), pid, Int(a, "attackerTrophyMod"));
			AddTrophies(pools, Str(players[defenderId], "poolId"), defenderId, Int(a, "defenderTrophyMod"));
			Write("pools", pools);

			JsonObject history = Read("history");
			JsonArray matches = history[defenderId] as JsonArray;
			if (matches == null)
				history[defenderId] = matches = new JsonArray();
			JsonNode match = matches.FirstOrDefault(m => Str(m, "attackerId") == pid && !Bool(m, "seen"));
			if (match == null) {
				match = new JsonObject {
					["matchId"] = Guid.NewGuid().ToString("N"), ["attackerId"] = pid, ["attacks"] = 0,
					["bestResult"] = 0, ["trophies"] = 0, ["revengesLeft"] = 1, ["replayId"] = string.Empty, ["seen"] = false
				};
				matches.Insert(0, match);
				if (matches.Count > HistoryLength)
					matches.RemoveAt(matches.Count - 1);
			}
			match["attacks"] = Int(match, "attacks") + 1;
			match["bestResult"] = Math.Max(Int(match, "bestResult"), Int(a, "result"));
			match["trophies"] = Int(match, "trophies") + Int(a, "defenderTrophyMod");
			match["when"] = Now();
			JsonObject replay = a["replay"] as JsonObject;
			if (replay != null && replay.ContainsKey("frames")) {
				string replayId = Guid.NewGuid().ToString("N");
				Write("replay-" + replayId, replay.DeepClone());
				match["replayId"] = replayId;
			}

			string revenged = Str(a, "revengeToMatchId");
			JsonArray mine = history[pid] as JsonArray;
			if (revenged.Length > 0 && mine != null) {
				foreach (JsonNode m in mine.Where(m => Str(m, "matchId") == revenged))
					m["revengesLeft"] = 0;
			}
			Write("history", history);
			return Ok();
		}

		static void AddTrophies(JsonObject pools, string poolId, string pid, int mod)
		{
			JsonNode pool = pools[poolId];
			if (pool != null && pool["players"][pid] != null)
				pool["players"][pid] = Math.Max(1, Int(pool["players"], pid) + mod);
		}

		static JsonObject MarkSeen(JsonObject a, string pid)
		{
			JsonObject history = Read("history");
			var ids = new HashSet<string>();
			JsonArray seen = a["matchIds"] as JsonArray;
			if (seen != null) {
				foreach (JsonNode id in seen)
					ids.Add(id.GetValue<string>());
			}
			JsonArray matches = history[pid] as JsonArray;
			if (matches != null) {
				foreach (JsonNode m in matches.Where(m => ids.Contains(Str(m, "matchId"))))
					m["seen"] = true;
				Write("history", history);
			}
			return Ok();
		}

		static JsonObject History(JsonObject players, string pid)
		{
			var list = new JsonArray();
			JsonArray matches = Read("history")[pid] as JsonArray;
			if (matches != null) {
				foreach (JsonNode m in matches.OrderByDescending(m => Int(m, "when"))) {
					list.Add(new JsonObject {
						["attackerSubState"] = SubState(players, Str(m, "attackerId")),
						["attacks"] = Int(m, "attacks"), ["bestResult"] = Int(m, "bestResult"),
						["trophies"] = Int(m, "trophies"), ["revengesLeft"] = Int(m, "revengesLeft"),
						["replayId"] = Str(m, "replayId"), ["matchId"] = Str(m, "matchId"),
						["seen"] = Bool(m, "seen"), ["when"] = Int(m, "when")
					});
				}
			}
			return new JsonObject { ["matches"] = list };
		}

		/// <summary>Other players' saved defenses, those nearest the player's trophies first.</summary>
		static JsonObject FindMatch(JsonObject players, string pid, JsonObject me)
		{
			int trophies = Int(me["stats"], "pvpTrophies");
			var list = new JsonArray();
			IEnumerable<KeyValuePair<string, JsonNode>> others = Read("defenses")
				.Where(d => d.Key != pid && players[d.Key] != null)
				.OrderBy(d => Math.Abs(Int(players[d.Key]["stats"], "pvpTrophies") - trophies))
				.Take(MatchesOffered);
			foreach (KeyValuePair<string, JsonNode> d in others)
				list.Add(new JsonObject { ["defense"] = WithPool(d.Value, players, d.Key), ["playerSubState"] = SubState(players, d.Key) });
			return new JsonObject { ["matches"] = list };
		}

		static JsonObject Replay(JsonObject a)
		{
			JsonObject stored = Read("replay-" + Str(a, "replayId"));
			return stored.Count > 0 ? new JsonObject { ["replay"] = stored } : new JsonObject();
		}
	}
}
