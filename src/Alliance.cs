/*
 * Models a guild parsed from server JSON, plus static state for the player's own guild, their rank
 * in it and pending hack donations. Deserialize builds either a summary entry or a detailed guild
 * with members, ranks and activity logs. For the player's own guild it reuses the existing
 * Alliance object, which keeps the reference check against my working. Permission helpers compare
 * myRank with a member's allianceRank, and qualifying donate events in the log become HackDonation
 * values that HacksToClaim later prunes by season.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class Alliance {
	public string guildId;

	public string name;
	public string description;
	public string language;
	
	public int minLevelToJoin;
	public int status;
	
	public int level;
	public int trophies;
	public int rank;

	public int guildPoints;

	/// <summary>
	/// Filled only by a detail parse; a summary parse leaves the list as it was.
	/// </summary>
	public List<NanoOtherPlayer> members;

	public List<AllianceEvent> events;
	public List<HackDonation> donations;

	/// <summary>
	/// Member count from a summary parse; a detail parse sets it to 0, and MemberCount then uses
	/// members.Count.
	/// </summary>
	int memberCount;

	public bool hasDetails;
	
	public Alliance() {
		members = new List<NanoOtherPlayer>();
	}

	public int MemberCount() {
		if (hasDetails)
			return members.Count;
		return memberCount;
	}
	
	public NanoOtherPlayer FindMember(string pid) {
		for (int i = 0; i < members.Count; i++) {
			if (members[i].pid == pid)
				return members[i];
		}
		return null;
	}
	
	/// <summary>
	/// Needs a strictly higher rank than the target, so members of equal rank cannot kick each
	/// other.
	/// </summary>
	public bool CanKick(NanoOtherPlayer player) {
		return IsMineButNotMe(player) && myRank > player.allianceRank;
	}

	/// <summary>
	/// Promotion works only on rank 0, making leader only on rank 1, and demotion on anyone above
	/// 0; all three require myRank 2 and exclude the player.
	/// </summary>
	public bool CanPromote(NanoOtherPlayer player) {
		return IsMineButNotMe(player) && myRank == 2 && player.allianceRank == 0;
	}
	
	public bool CanMakeLeader(NanoOtherPlayer player) {
		return IsMineButNotMe(player) && myRank == 2 && player.allianceRank == 1;
	}

	public bool CanDemote(NanoOtherPlayer player) {
		return IsMineButNotMe(player) && myRank == 2 && player.allianceRank > 0;
	}
	
	public bool CanEdit() {
		return IsMine() && myRank == 2;
	}
	
	/// <summary>
	/// Reference comparison, which holds because Deserialize updates the my instance in place for
	/// detail parses of the player's own guild.
	/// </summary>
	public bool IsMine() {
		return this == my;
	}

	public bool IsMineButNotMe(NanoOtherPlayer player) {
		return IsMine() && player.pid != NanoMeta.instance.playerId;
	}
	
	public bool CanJoin(NanoPlayerData pdata) {
		return !IsMine() && pdata.PlayerLevel() >= minLevelToJoin && MemberCount() < NanoMainLoop.instance.alliances.guildMaxMembers;
	}
	
	public static Alliance my;
	public static int myRank;
	/// <summary>
	/// Last positive currentPoints seen for the player, used when the server reports 0.
	/// </summary>
	public static int myOldCurrentPoints;
	static int myJoinTs;
	
	/// <summary>
	/// Returns null when obj is null or has no name, and a guildRequirements key selects the detail
	/// branch. A detail parse of the player's own guild updates my in place. Otherwise a matching
	/// stub is reused, and a fresh Alliance is made when guildId differs or no stub is given.
	/// </summary>
	public static Alliance Deserialize(NanoMainLoop master, JSONObject obj, Alliance stub = null) {
		if (obj == null || !obj.ContainsKey("name")) {
			UnityEngine.Debug.Log(">>>> No guild.. <<<<");
			return null;
		}
		
		string guildId = obj.GetString("id");
		bool isDetail = obj.ContainsKey("guildRequirements");
		
		Alliance a;
		// Events and donations are rebuilt only when no stub was passed, so a refresh through an
		// existing stub keeps its logs.
		bool isFirst = stub == null;

		if (my != null && guildId == my.guildId && isDetail) {
			a = my;
		} else {
			if (isFirst || guildId != stub.guildId) {
				a = new Alliance();
				a.guildId = guildId;
			} else {
				a = stub;
			}
		}
		
		a.name = obj.GetString("name");
		a.level = PUtils.GetInt(obj, "level");
		a.trophies = PUtils.GetInt(obj, "trophies");
		// Reset on every parse; only the detail branch fills it back in.
		a.description = string.Empty;
		
		if (!isDetail) {
			a.minLevelToJoin = PUtils.GetInt(obj, "minLevel");
			a.memberCount = PUtils.GetInt(obj, "membersSize");
			a.rank = PUtils.GetInt(obj, "rank");
			a.language = string.Empty;
			a.hasDetails = false;
		} else {
			JSONObject reqs = obj.GetObject("guildRequirements");
			a.minLevelToJoin = PUtils.GetInt(reqs, "minLevel");
			a.status = PUtils.GetInt(reqs, "status");
			a.language = reqs.GetString("language");
			
			JSONArray subStates = obj.GetArray("subStates");
			
			// In detail mode trophies become the sum of the members' pvpTrophies.
			a.trophies = 0;
			a.members.Clear();
			
			for (int i = 0; i < subStates.Length; i++) {
				NanoOtherPlayer op = new NanoOtherPlayer(subStates[i].Obj);
				op.isMe = op.pid == master.meta.playerId;
				a.members.Add(op);
				
				a.trophies += op.pvpTrophies;
			}
			
			a.description = obj.GetString("description");
			a.guildPoints = PUtils.GetInt(obj, "points");
			
			a.memberCount = 0;
			a.hasDetails = true;

			JSONArray membersRanks = obj.GetArray("members");
			
			// Ranks and points come from a separate members array matched by playerId; a rank with
			// no matching subState is logged and skipped.
			for (int i = 0; i < membersRanks.Length; i++) {
				JSONObject m = membersRanks[i].Obj;
				
				string pid = m.GetString("playerId");
				NanoOtherPlayer member = a.FindMember(pid);
				if (member != null) {
					member.allianceRank = PUtils.GetInt(m, "rank");
					member.lastPoints = PUtils.GetInt(m, "lastPoints");
					member.totalPoints = PUtils.GetInt(m, "totalPoints");
					member.currentPoints = PUtils.GetInt(m, "currentPoints");
					member.joinedAt = PUtils.GetInt(m, "joinedAt");
					// Must run before the log loop below, because the donation filter reads the
					// myJoinTs set here.
					if (member.isMe) {
						myRank = member.allianceRank;
						myJoinTs = member.joinedAt;
						// A 0 from the server is replaced by the remembered value: 40 seen earlier
						// and then 0 received keeps 40.
						if (member.currentPoints > 0) {
							myOldCurrentPoints = member.currentPoints;
						} else {
							member.currentPoints = myOldCurrentPoints;
						}
					}
				} else {
					UnityEngine.Debug.LogWarning("--- guild rank for "+pid+" without subState??");
				}
			}

			// Sorts descending by rank, then current points, then trophies.
			a.members.Sort(delegate(NanoOtherPlayer p1, NanoOtherPlayer p2) {
				int comp = p2.allianceRank.CompareTo(p1.allianceRank);
				if (comp == 0) {
					comp = p2.currentPoints.CompareTo(p1.currentPoints);
				}
				if (comp == 0) {
					comp = p2.pvpTrophies.CompareTo(p1.pvpTrophies);
				}
				return comp;
			});
			
			if (isFirst) {
				if (a.events == null)
					a.events = new List<AllianceEvent>();
				else
					a.events.Clear();
				
				if (a.donations == null)
					a.donations = new List<HackDonation>();
				else
					a.donations.Clear();

				JSONArray guildLogs = obj.GetArray("guildLogs");
				for (int i = 0; i < guildLogs.Length; i++) {
					AllianceEvent ae = new AllianceEvent(guildLogs[i].Obj, a);
					// A donation counts only if it is a donate event at or after both the season
					// start and the player's join time, was not made under the player's own alias,
					// and is not yet recorded as claimed in pdata. Every log entry goes into
					// events either way.
					if (ae.IsDonateEvent()
						&& ae.ts >= master.meta.seasonStartTs
						&& ae.ts >= myJoinTs
						&& ae.actorName != master.meta.playerAlias)
					{
						HackDonation donation = new HackDonation(ae);
						if (!master.pdata.AlreadyClaimed(donation)) {
							a.donations.Add(donation);
						}
					}
					a.events.Add(ae);
				}

				if (NanoMeta.debugLogging) {
					UnityEngine.Debug.Log("--- alliance has "+a.events.Count+ " events logged and "+a.donations.Count+" valid donations");
				}
			}
		}	
		
		return a;
	}
	
	public static void Reset() {
		my = null;
		myOldCurrentPoints = 0;
		myRank = 0;
		myJoinTs = 0;
	}

	public static List<NanoOtherPlayer> Friends() {
		List<NanoOtherPlayer> ans = new List<NanoOtherPlayer>();
		if (my == null)
			return ans;
		
		for (int i = 0; i < my.members.Count; i++) {
			if (!my.members[i].isMe)
				ans.Add(my.members[i]);
		}
		return ans;
	}
	
	public static int MyGuildSize() {
		return my != null ? my.MemberCount() : 0;
	}

	/// <summary>
	/// Timestamp of the last event in log order, or 0 when there is no guild or no events.
	/// </summary>
	public static int MyGuildLastEventTs() {
		if (my == null || my.events == null || my.events.Count == 0)
			return 0;
		return PUtils.Last(my.events).ts;
	}

	/// <summary>
	/// Removes donations older than seasonStart in place. The index advances only when an entry is
	/// kept, so a removal never skips the next one. Returns the remaining count.
	/// </summary>
	public static int HacksToClaim(int seasonStart) {
		if (my == null || my.donations == null)
			return 0;
		int i = 0;
		while (i < my.donations.Count) {
			if (my.donations[i].ts < seasonStart) {
				my.donations.RemoveAt(i);
			} else {
				i++;
			}
		}
		return my.donations.Count;
	}
}

public struct AllianceEvent {
	public string aid;
	public int eventId;
	public NanoOtherPlayer actor;
	public string actorName;
	public NanoOtherPlayer subject;
	public string subjectName;
	public string message;
	public int ts; // timestamp

	public AllianceEvent(JSONObject obj, Alliance a) {
		aid = obj.GetString("id");
		eventId = PUtils.GetInt(obj, "action");
		actor = a.FindMember(obj.GetString("actorId"));
		actorName = obj.GetString("actorName");
		subject = a.FindMember(obj.GetString("subjectId"));
		subjectName = obj.GetString("subjectName");
		message = obj.GetString("message");
		ts = PUtils.GetInt(obj, "when");
	}

	public bool IsDonateEvent() {
		return eventId == 30;
	}

	/// <summary>
	/// Expects a message like "3:25", giving partNo 3 and amount 25. Both stay 0 for other events
	/// or for messages of two characters or fewer.
	/// </summary>
	public void ParseDonation(out int partNo, out int amount) {
		partNo = amount = 0;
		if (IsDonateEvent() && message.Length>2) {
			string[] parts = message.Split(new char[]{':'});
			partNo = int.Parse(parts[0]);
			amount = int.Parse(parts[1]);
		}
	}

	/// <summary>
	/// Looks up text under "event." plus eventId, passing actor, subject, message and the formatted
	/// donation detail, which stays empty for other events.
	/// </summary>
	public string ToText() {
		string partHackDetails = string.Empty;
		if (IsDonateEvent() && message.Length>2) {
			int partNo, amount;
			ParseDonation(out partNo, out amount);
			partHackDetails = LS.Format("event.X_of_hack_Y", amount, NanoPart.Name(partNo));
		}
		return LS.Format("event."+eventId, actorName, subjectName, message, partHackDetails);
	}
}

public struct HackDonation {
	public string donationId;
	public NanoOtherPlayer donator;
	public string donatorName;
	public int hackPartNo;
	public int amount;
	public int ts;

	/// <summary>
	/// Copies id, donor and time from the log event and parses the part number and amount from its
	/// message.
	/// </summary>
	public HackDonation(AllianceEvent ae) {
		donationId = ae.aid;
		donator = ae.actor;
		donatorName = ae.actorName;
		ae.ParseDonation(out hackPartNo, out amount);
		ts = ae.ts;
	}
}
