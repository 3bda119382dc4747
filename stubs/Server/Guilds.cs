// Stand-in for the game's backend (its server): alliances. Their members and ranks (0 member, 1 officer,
// 2 leader), their log of events, points and level, search and leaderboard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace NanoServer
{
	public static partial class Backend
	{
		// Event ids in an alliance's log.
		const int Joined = 10, Left = 11, Promoted = 14, Kicked = 15, MadeLeader = 16, ArenaPoints = 24, Donated = 30, LevelUp = 40;
		const int LogLength = 50;

		/// <summary>Fail codes: 600 no such alliance (or none), 610 name taken or already in one, 620 kicked,
		/// 630 not allowed, 640 full, 650 level too low.</summary>
		static JsonObject Guild(JsonObject a, JsonObject players, string pid, JsonObject me)
		{
			string gid = Str(a, "guildId");
			if (gid.Length == 0) {
				if (me.Remove("kickedFrom")) {
					Write("players", players);
					return Fail(620);
				}
				gid = Str(me, "guildId");
				if (gid.Length == 0)
					return new JsonObject();
			}
			JsonObject guild = Read("guilds")[gid] as JsonObject;
			return guild == null ? Fail(600) : new JsonObject { ["guild"] = Detail(guild, players) };
		}

		static JsonObject GuildCreate(JsonObject a, JsonObject players, string pid, JsonObject me)
		{
			JsonObject guilds = Read("guilds");
			string name = Str(a, "name").Trim();
			if (Str(me, "guildId").Length > 0 || !NameFree(guilds, name))
				return Fail(610);
			string gid = Guid.NewGuid().ToString("N");
			var guild = new JsonObject {
				["id"] = gid, ["name"] = name, ["description"] = Str(a, "description"), ["language"] = string.Empty,
				["status"] = 0, ["minLevel"] = Math.Max(1, Int(a, "minLevel")), ["points"] = 0,
				["members"] = new JsonArray(), ["logs"] = new JsonArray()
			};
			guilds[gid] = guild;
			return Enter(guilds, guild, players, pid, me, 2);
		}

		static JsonObject GuildJoin(JsonObject a, JsonObject players, string pid, JsonObject me)
		{
			JsonObject guild = Read("guilds")[Str(a, "guildId")] as JsonObject;
			if (guild == null)
				return Fail(600);
			if (Str(me, "guildId") == Str(guild, "id"))
				return Fail(610);
			if (guild["members"].AsArray().Count >= Int(ServerConfig()["guildConfig"], "guildMaxMembers"))
				return Fail(640);
			if (TeamLevel(me) < Int(guild, "minLevel"))
				return Fail(650);
			// A player in another alliance leaves it (the game has asked to).
			if (Str(me, "guildId").Length > 0)
				GuildLeave(players, pid, me);
			JsonObject guilds = Read("guilds");
			return Enter(guilds, guilds[Str(guild, "id")].AsObject(), players, pid, me, 0);
		}

		static JsonObject Enter(JsonObject guilds, JsonObject guild, JsonObject players, string pid, JsonObject me, int rank)
		{
			guild["members"].AsArray().Add(new JsonObject {
				["playerId"] = pid, ["rank"] = rank, ["joinedAt"] = Now(), ["lastPoints"] = 0, ["totalPoints"] = 0, ["currentPoints"] = 0
			});
			me["guildId"] = Str(guild, "id");
			me.Remove("kickedFrom");
			Log(guild, Joined, players, pid, null, string.Empty);
			Write("guilds", guilds);
			Write("players", players);
			return new JsonObject { ["guild"] = Detail(guild, players) };
		}

		static JsonObject GuildEdit(JsonObject a, JsonObject players, string pid, JsonObject me)
		{
			JsonObject guilds = Read("guilds");
			JsonObject guild = guilds[Str(me, "guildId")] as JsonObject;
			if (guild == null)
				return Fail(600);
			if (Int(Member(guild, pid), "rank") != 2)
				return Fail(630);
			guild["description"] = Str(a, "description");
			guild["minLevel"] = Math.Max(1, Int(a, "minLevel"));
			Write("guilds", guilds);
			return new JsonObject { ["guild"] = Detail(guild, players) };
		}

		static bool NameFree(JsonObject guilds, string name)
		{
			name = name.Trim();
			return name.Length >= 2 && name.Length <= 24
				&& !guilds.Any(g => string.Equals(Str(g.Value, "name"), name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>An empty pattern recommends alliances the player could join; else names containing it.</summary>
		static JsonObject GuildSearch(JsonObject a, JsonObject players, JsonObject me)
		{
			string pattern = Str(a, "pattern");
			int maxMembers = Int(ServerConfig()["guildConfig"], "guildMaxMembers");
			List<JsonObject> ranked = Ranked(Read("guilds"), players);
			IEnumerable<JsonObject> found = pattern.Length == 0
				? ranked.Where(g => g["members"].AsArray().Count < maxMembers && Int(g, "minLevel") <= TeamLevel(me)
					&& Str(g, "id") != Str(me, "guildId")).Take(10)
				: ranked.Where(g => Str(g, "name").IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0).Take(25);
			var list = new JsonArray();
			foreach (JsonObject g in found)
				list.Add(Summary(g, players, ranked.IndexOf(g) + 1));
			return new JsonObject { ["guilds"] = list };
		}

		static JsonObject GuildLeave(JsonObject players, string pid, JsonObject me)
		{
			JsonObject guilds = Read("guilds");
			string gid = Str(me, "guildId");
			JsonObject guild = guilds[gid] as JsonObject;
			me.Remove("guildId");
			if (guild == null) {
				Write("players", players);
				return Ok();
			}
			JsonArray members = guild["members"].AsArray();
			members.Remove(Member(guild, pid));
			Log(guild, Left, players, pid, null, string.Empty);
			if (members.Count == 0) {
				guilds.Remove(gid);
			} else if (!members.Any(m => Int(m, "rank") == 2)) {
				JsonNode next = members.OrderByDescending(m => Int(m, "rank")).ThenBy(m => Int(m, "joinedAt")).First();
				next["rank"] = 2;
			}
			Write("guilds", guilds);
			Write("players", players);
			return Ok();
		}

		/// <summary>Kick (anyone ranked below the actor), promote or demote (by the leader); a member
		/// promoted to leader leaves the old leader an officer.</summary>
		static JsonObject GuildMember(JsonObject a, JsonObject players, string pid, JsonObject me)
		{
			JsonObject guilds = Read("guilds");
			JsonObject guild = guilds[Str(me, "guildId")] as JsonObject;
			string sid = Str(a, "subjectId");
			JsonNode actor = guild != null ? Member(guild, pid) : null;
			JsonNode subject = guild != null && sid != pid ? Member(guild, sid) : null;
			if (subject == null)
				return Fail(600);
			int actorRank = Int(actor, "rank");
			int subjectRank = Int(subject, "rank");
			switch (Str(a, "op")) {
			case "kick":
				if (actorRank <= subjectRank)
					return Fail(630);
				guild["members"].AsArray().Remove(subject);
				JsonObject kicked = players[sid].AsObject();
				kicked.Remove("guildId");
				kicked["kickedFrom"] = Str(guild, "id");
				Log(guild, Kicked, players, pid, sid, string.Empty);
				break;
			case "promote":
				if (actorRank != 2 || subjectRank >= 2)
					return Fail(630);
				subject["rank"] = subjectRank + 1;
				if (subjectRank + 1 == 2)
					actor["rank"] = 1;
				Log(guild, subjectRank + 1 == 2 ? MadeLeader : Promoted, players, pid, sid, string.Empty);
				break;
			case "demote":
				if (actorRank != 2 || subjectRank == 0)
					return Fail(630);
				subject["rank"] = 0;
				break;
			default:
				return Fail(630);
			}
			Write("guilds", guilds);
			Write("players", players);
			return Ok();
		}

		/// <summary>Hacks bought for the alliance go into its log ("part:amount") for the members to claim.</summary>
		static JsonObject GuildDonate(JsonObject a, JsonObject players, string pid, JsonObject me)
		{
			JsonObject guilds = Read("guilds");
			JsonObject guild = guilds[Str(me, "guildId")] as JsonObject;
			if (guild == null)
				return Fail(600);
			Log(guild, Donated, players, pid, null, Int(a, "partNo") + ":" + Int(a, "amount"));
			Write("guilds", guilds);
			return new JsonObject { ["guild"] = Detail(guild, players) };
		}

		static JsonObject GuildLeaderboard(JsonObject a, JsonObject players, JsonObject me)
		{
			List<JsonObject> ranked = Ranked(Read("guilds"), players);
			var list = new JsonArray();
			for (int i = 0; i < ranked.Count && i < Math.Max(1, Int(a, "count")); i++)
				list.Add(Summary(ranked[i], players, i + 1));
			int mine = ranked.FindIndex(g => Str(g, "id") == Str(me, "guildId"));
			return new JsonObject { ["playerGuildPosition"] = mine + 1, ["guilds"] = list };
		}

		static void AddGuildPoints(JsonObject players, string pid, JsonObject me, int points)
		{
			JsonObject guilds = Read("guilds");
			JsonObject guild = guilds[Str(me, "guildId")] as JsonObject;
			if (guild == null || points <= 0)
				return;
			JsonNode member = Member(guild, pid);
			member["lastPoints"] = points;
			member["currentPoints"] = Int(member, "currentPoints") + points;
			member["totalPoints"] = Int(member, "totalPoints") + points;
			int level = Level(guild);
			guild["points"] = Int(guild, "points") + points;
			Log(guild, ArenaPoints, players, pid, null, points.ToString());
			int reached = Level(guild);
			if (reached > level)
				Log(guild, LevelUp, players, null, null, reached.ToString());
			Write("guilds", guilds);
		}

		// A player who has not saved yet is at the first level.
		static int TeamLevel(JsonObject me)
		{
			return Math.Max(1, Int(me["stats"], "teamLevel"));
		}

		static JsonNode Member(JsonObject guild, string pid)
		{
			return guild["members"].AsArray().FirstOrDefault(m => Str(m, "playerId") == pid);
		}

		static void Log(JsonObject guild, int action, JsonObject players, string actorId, string subjectId, string message)
		{
			JsonArray logs = guild["logs"].AsArray();
			logs.Add(new JsonObject {
				["id"] = Guid.NewGuid().ToString("N"), ["action"] = action,
				["actorId"] = actorId ?? string.Empty, ["actorName"] = Str(actorId != null ? players[actorId] : null, "alias"),
				["subjectId"] = subjectId ?? string.Empty, ["subjectName"] = Str(subjectId != null ? players[subjectId] : null, "alias"),
				["message"] = message, ["when"] = Now()
			});
			if (logs.Count > LogLength)
				logs.RemoveAt(0);
		}

		/// <summary>The level whose point limit (config guildLevels) the alliance has reached; 1 at least.</summary>
		static int Level(JsonObject guild)
		{
			JsonArray limits = ServerConfig()["guildConfig"]["guildLevels"].AsArray();
			int level = 1;
			for (int i = 1; i < limits.Count; i++) {
				if (Int(guild, "points") >= Num(limits[i]))
					level = i;
			}
			return level;
		}

		static int Trophies(JsonObject guild, JsonObject players)
		{
			return guild["members"].AsArray().Sum(m => Int(players[Str(m, "playerId")]?["stats"], "pvpTrophies"));
		}

		static List<JsonObject> Ranked(JsonObject guilds, JsonObject players)
		{
			return guilds.Select(g => g.Value.AsObject()).OrderByDescending(g => Int(g, "points"))
				.ThenByDescending(g => Trophies(g, players)).ToList();
		}

		static JsonObject Summary(JsonObject guild, JsonObject players, int rank)
		{
			return new JsonObject {
				["id"] = Str(guild, "id"), ["name"] = Str(guild, "name"), ["level"] = Level(guild), ["trophies"] = Trophies(guild, players),
				["minLevel"] = Int(guild, "minLevel"), ["membersSize"] = guild["members"].AsArray().Count, ["rank"] = rank
			};
		}

		static JsonObject Detail(JsonObject guild, JsonObject players)
		{
			var subStates = new JsonArray();
			foreach (JsonNode m in guild["members"].AsArray())
				subStates.Add(SubState(players, Str(m, "playerId")));
			return new JsonObject {
				["id"] = Str(guild, "id"), ["name"] = Str(guild, "name"), ["level"] = Level(guild), ["trophies"] = Trophies(guild, players),
				["description"] = Str(guild, "description"), ["points"] = Int(guild, "points"),
				["guildRequirements"] = new JsonObject { ["minLevel"] = Int(guild, "minLevel"), ["status"] = Int(guild, "status"), ["language"] = Str(guild, "language") },
				["subStates"] = subStates,
				["members"] = guild["members"].DeepClone(),
				["guildLogs"] = guild["logs"].DeepClone()
			};
		}
	}
}
