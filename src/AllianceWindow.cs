/*
 * Drives the alliance screen and keeps the player's alliance state in step with the backend. UI
 * actions never call the backend directly: the Initiate… methods, member edits and hack purchases
 * only set pending fields or queue ops. RunPriorityBackendOp and RunBackendOp then start at most
 * one matching request per call, and the …Done callbacks clear that pending state and refresh the
 * tabs. Timestamps from ServerTimeNow decide when my alliance, the recommended list and the
 * leaderboard are fetched again. Flags set while loading data choose which alert popup
 * ShowNextPopup shows next.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AllianceWindow : PanelWindow 
{
	/// <summary>
	/// Reload intervals are compared against ServerTimeNow values and written as minutes times 60;
	/// the longer "InBackground" values apply when the alliance popup is not active.
	/// </summary>
	private static readonly int reloadMyAllianceDelay = 1 * 60;
	private static readonly int reloadMyAllianceDelayInBackground = 15 * 60;
	private static readonly int reloadRecommendedDelay = 30 * 60;
	private static readonly int reloadLeaderboardDelay = 5 * 60;
	private static readonly int reloadLeaderboardDelayInBackground = 45 * 60;

	public static AllianceWindow instance;
	public NanoTabs tabs;
	public JoinAllianceTab joinTab;
	public AllianceActivityTab eventsTab;
	public OtherAlliancesTab othersTab;
	public Collection myAllianceCollection;
	public Collection otherAllianceCollection;
	public AllianceShopTab shopTab;
	public GameObject loadingPanel;

	private AllianceInfoPage myAllianceTab;
	private AllianceInfoPage otherAlliancePage;

	public List<Alliance> recommended {get;private set;}
	public Alliance[] leaderboard {get;private set;}
	/// <summary>
	/// Zero means never loaded; writing 1 here elsewhere makes the data count as stale, so the next
	/// scheduler pass reloads it.
	/// </summary>
	private int myAllianceLoadedAt = 0;
	private int recommendedLoadedAt = 0;
	private int leaderboardLoadedAt = 0;

	private Alliance allianceToCreate = null;
	private Alliance allianceToJoin = null;
	private Alliance allianceToFill = null;
	private string searchPattern = null;
	private string nameChecked = null;
	private bool needToLeave = false;
	private bool isGettingLeaderboard = false;
	private bool needToSave = false;
	private List<DonateOp> donateOps = null;
	private List<MemberOp> memberOps = null;

	public int guildMaxMembers {get;private set;}
	private bool shouldGoBackToTab = false;
	private bool justKickedOut = false;
	private bool hasNewDonations = false;
	private bool hasNewGuildLevel = false;
	private bool alertNoGuild = false;

	/// <summary>
	/// Filled by ParseConfig; must be set before IsMaxLevel, AllianceLevelPointNeed or
	/// AlliancePointsFromBracket are called.
	/// </summary>
	private int[] guildLevelLimits = null;
	private int[,] pvpGuildPoints = null;

	/// <summary>
	/// Publishes this window as the static instance and as master.alliances, then caches the single
	/// info page in each collection for later Show calls.
	/// </summary>
	public override void Prepare()
	{
		instance = this;
		recommended = null;
		leaderboard = null;
		memberOps = new List<MemberOp>();
		donateOps = new List<DonateOp>();
		base.Prepare();
		master.alliances = this;
		myAllianceTab = myAllianceCollection.GetFirstObject<AllianceInfoPage>();
		otherAlliancePage = otherAllianceCollection.GetFirstObject<AllianceInfoPage>();
		tabs.SetTabClickedCallback(TabClicked);
	}

	/// <summary>
	/// Clears all cached and pending alliance state, including the player's own alliance, without
	/// touching the UI.
	/// </summary>
	public void Reset()
	{
		Alliance.my = null;
		memberOps.Clear();
		donateOps.Clear();
		recommended = null;
		leaderboard = null;
		myAllianceLoadedAt = 0;
		recommendedLoadedAt = 0;
		leaderboardLoadedAt = 0;

		allianceToCreate = null;
		allianceToJoin = null;
		allianceToFill = null;
		searchPattern = null;
		nameChecked = null;
		needToLeave = false;
		isGettingLeaderboard = false;
		needToSave = false;

		justKickedOut = false;
		hasNewDonations = false;
		hasNewGuildLevel = false;
		alertNoGuild = false;
	}

	public bool Unlocked()
	{
		return NanoBotModel.UnlockedElites() > 2;
	}

	public override void BackButtonClicked()
	{
		if (shouldGoBackToTab) GoBackToTab();
			else base.BackButtonClicked();
	}

	private void GoBackToTab()
	{
		shouldGoBackToTab = false;
		master.metaHud.SetBackButonText(master.popups.BackButtonTitleById(returnPopupId));
		tabs.ShowCurrentTabContent(true);
		otherAllianceCollection.gameObject.SetActive(false);
	}

	/// <summary>
	/// The alert is shown 0.2 s later by name through Invoke, after the tab and popup have been
	/// switched in.
	/// </summary>
	public void Activate(Tab startTab = Tab.home)
	{
		shouldGoBackToTab = false;
		alertNoGuild = false;
		GoToTab(startTab);
		if (ShouldAlert()) Invoke("ShowNextPopup", 0.2f);
		master.popups.Show(PopupId.alliance,false);
	}
 
	/// <summary>
	/// Shows at most one alert per call, in priority order kicked out, new level, then new
	/// donations, and clears only the flag it shows; other flags wait for the next call.
	/// </summary>
	public void ShowNextPopup()
	{
		if (justKickedOut)
		{
			justKickedOut = false;
			CannotBeDoneGenericPopup.instance.Activate(LS.Get("w.alliance.title.kicked_out"), LS.Get("w.alliance.text.kicked_out"));
		}
		else if (hasNewGuildLevel)
		{
			NewAllianceLevelPopup.Activate();
			hasNewGuildLevel = false;
		}
		else if (hasNewDonations)
		{
			Debug.Log(" ####  SHOW AND CLAIM HACKS #### ");
			hasNewDonations = false;
			master.popups.Show(PopupId.allianceHacksClaimed, true);
		}
	}

	public bool ShouldAlert()
	{
		return Unlocked() && (justKickedOut || hasNewDonations || hasNewGuildLevel || alertNoGuild);
	}

	private void GoToTab(Tab tab)
	{
		tabs.TabClicked((int)tab);
	}

	public void TabClicked()
	{
		RefreshTabs();
	}

	/// <summary>
	/// Runs whenever a tab is picked or alliance state changes; it also closes any open
	/// other-alliance page, and the home tab shows either my alliance or the join screen depending
	/// on Alliance.my.
	/// </summary>
	private void RefreshTabs()
	{
		loadingPanel.SetActive(false);
		if (shouldGoBackToTab) GoBackToTab();
		if (tabs.selected == (int)Tab.home)
		{
			if (Alliance.my != null) myAllianceTab.Show(Alliance.my);
				else joinTab.Refresh();
		}
		else if (tabs.selected == (int)Tab.hacks)
			shopTab.Refresh();
		else if (tabs.selected == (int)Tab.activity)
			eventsTab.Refresh();
		else if (tabs.selected == (int)Tab.rank)
			othersTab.Refresh();
		myAllianceCollection.gameObject.SetActive(Alliance.my != null);
		joinTab.gameObject.SetActive(Alliance.my == null);
		otherAllianceCollection.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides the current tab behind another alliance's page; shouldGoBackToTab makes the next back
	/// press return to the tab instead of leaving the window.
	/// </summary>
	public void ShowAllianceInfo(Alliance a)
	{
		tabs.ShowCurrentTabContent(false);
		otherAllianceCollection.gameObject.SetActive(true);
		otherAlliancePage.Show(a);
		shouldGoBackToTab = true;
		master.metaHud.SetBackButonText(LS.Get("ui.button.back"));
	}

	public void RefreshMyAlliance()
	{
		if (Alliance.my != null) myAllianceTab.Show(Alliance.my);
			else if (NanoMeta.debugLogging) Debug.LogWarning("Trying to refresh My alliance while not in an alliance.");
	}

	public bool RunPriorityBackendOp()
	{
		// Donations are sent first and one at a time; the head of donateOps is removed only in
		// DonateHacksDone.
		if (donateOps.Count > 0)
		{
			master.meta.DonateHacks(donateOps[0]);
			return true;
		}
		else if (allianceToCreate != null)
		{
			master.meta.CreateAlliance(allianceToCreate);
		}
		return false;
	}

	/// <summary>
	/// Starts the first pending request in this fixed order and returns true if one was started;
	/// each field stays set until its callback clears it, so the same request is issued again on
	/// later calls until then.
	/// </summary>
	public bool RunBackendOp()
	{
		if (allianceToJoin != null)
		{
			master.meta.JoinAlliance(allianceToJoin.guildId);
		}
		else if (allianceToFill != null)
			master.meta.GetAllianceData(allianceToFill);
		else if (needToSave && Alliance.my != null)
			master.meta.EditAlliance(Alliance.my);
		else if (!String.IsNullOrEmpty(nameChecked))
			master.meta.CheckName(nameChecked);
		else if (!String.IsNullOrEmpty(searchPattern))
			master.meta.SearchAlliances(searchPattern);
		else if (needToLeave)
			master.meta.LeaveAlliance();
		else if (memberOps.Count > 0)
			master.meta.AllianceMemberOp(memberOps[0]);
		else if (ShouldReloadMyAlliance())
			master.meta.GetAllianceData(null);
		else if (isGettingLeaderboard)
			master.meta.GetLeaderboard(25);
		else if (ShouldLoadRecommended())
			master.meta.SearchAlliances(String.Empty);
		else
			return false;
		return true;
	}

	private bool ShouldLoadRecommended()
	{
		int now = master.meta.ServerTimeNow();
		return Alliance.my == null && (recommended == null || now > recommendedLoadedAt + reloadRecommendedDelay);
	}

	/// <summary>
	/// Example: loaded at 1000, reload once now passes 1060 while the window is open, or 1900 while
	/// it is in the background.
	/// </summary>
	private bool ShouldReloadMyAlliance()
	{
		int now = master.meta.ServerTimeNow();
		bool windowOpen = master.popups.IsActive(PopupId.alliance);
		return Alliance.my != null && now > myAllianceLoadedAt + (windowOpen ? reloadMyAllianceDelay : reloadMyAllianceDelayInBackground);
	}

	/// <summary>
	/// Shared by create and join success; it drops the leave, save and member-op state that
	/// belonged to the previous membership.
	/// </summary>
	private void Joined(Alliance a)
	{
		Alliance.my = a;
		myAllianceLoadedAt = master.meta.ServerTimeNow();
		// A rank of 0 sets the leaderboard timestamp to 1 so the next leaderboard request is not
		// blocked as fresh.
		if (a.rank == 0) leaderboardLoadedAt = 1;
		master.pdata.lastKnownGuildLevel = a.level;
		needToLeave = false;
		needToSave = false;
		allianceToJoin = null;
		memberOps.Clear();
	}

	public int AlliancePointsFromBracket(int bracket, int pvpRank)
	{
		// Indexed [rank, bracket]; ParseConfig sizes the table to pvpMaxRank + 1 rows and 3
		// columns.
		return pvpGuildPoints[pvpRank,bracket];
	}

	public bool IsMaxLevel(int level)
	{
		// The last guildLevels entry is the top level: with 5 entries, levels 4 and above are max
		// and reuse the last limit.
		return level >= guildLevelLimits.Length - 1;
	}

	public int AllianceLevelPointNeed(int level)
	{
		return IsMaxLevel(level) ? guildLevelLimits.Last() : guildLevelLimits[level];
	}

	/// <summary>
	/// A null result counts as 500; a result without a "fail" key counts as success (0).
	/// </summary>
	private int FailCode(JSONObject result)
	{
		if (result == null)
			return 500;
		return result.ContainsKey("fail") ? result.GetInt("fail") : 0;
	}

	public void ParseConfig(JSONObject obj)
	{
		guildMaxMembers = obj.GetInt("guildMaxMembers");
		JSONArray arr = obj.GetArray("guildLevels");
		guildLevelLimits = new int[arr.Length];
		for (int i = 0; i < arr.Length; ++i) guildLevelLimits[i] = (int)arr[i].Number;
		// Config rows beyond pvpMaxRank + 1, or more than 3 values per row, throw
		// IndexOutOfRangeException; missing cells stay 0.
		pvpGuildPoints = new int[Config.Multiplayer.pvpMaxRank + 1,3];
		arr = obj.GetArray("pvpGuildPoints");
		for (int i = 0; i < arr.Length; ++i)
		{
			JSONArray row = arr[i].Array;
			for (int j = 0; j < row.Length; ++j) pvpGuildPoints[i, j] = (int)row[j].Number;
		}
	}

	/// <summary>
	/// A null stub means the player's own alliance; otherwise the result fills the details of the
	/// stub passed in.
	/// </summary>
	public void AllianceLoaded(JSONObject result, Alliance stub)
	{
		int fail = FailCode(result);
		bool mine = stub == null;
		if (fail == 0 && result.ContainsKey("guild"))
		{
			// Comparing the newest event time before and after deserializing refreshes the
			// activity tab only when new events arrived.
			int oldEvTs = Alliance.MyGuildLastEventTs();
			Alliance a = Alliance.Deserialize(master, result.GetObject("guild"), stub);
			if (mine)
			{
				Alliance.my = a;
				myAllianceLoadedAt = master.meta.ServerTimeNow();
				hasNewDonations = a.donations.Count > 0;
				hasNewGuildLevel = a.level > NanoMainLoop.instance.pdata.lastKnownGuildLevel;
				int newEvTs = Alliance.MyGuildLastEventTs();
				if (master.popups.IsActive(PopupId.alliance)) myAllianceTab.Show(a);
				if (newEvTs > oldEvTs) eventsTab.Refresh();
			}
			else if (stub == allianceToFill)
			{
				allianceToFill = null;
				otherAlliancePage.PopulateDetails();
			}
		}
		else if (fail == 0 && mine)
		{
			// Success without a guild means the player has no alliance; the no-guild alert is
			// raised only on the first load and only while the window is closed.
			if (myAllianceLoadedAt == 0 && !master.popups.IsActive(PopupId.alliance)) alertNoGuild = true;
		}
		else if (fail == 620 && mine)
		{
			if (NanoMeta.debugLogging) Debug.Log("#### KICKED  ####");
			Alliance.my = null;
			myAllianceLoadedAt = master.meta.ServerTimeNow();
			justKickedOut = true;
			hasNewDonations = false;
			hasNewGuildLevel = false;
			eventsTab.Refresh();
		}
		// Code 600 drops the detail request so RunBackendOp stops repeating it.
		if (fail == 600 && stub == allianceToFill) allianceToFill = null;
		if (master.popups.IsActive(PopupId.alliance))
		{
			ShowNextPopup();
		}
	}

	public void CreateAllianceDone(JSONObject result)
	{
		allianceToCreate = null;
		int fail = FailCode(result);
		if (fail == 0)
		{
			Alliance a = Alliance.Deserialize(master, result.GetObject("guild"), null);
			Joined(a);
		}
		else
		{
			// A failed create gives back the newAllianceCost tokens.
			master.pdata.AwardTokens(Config.MetaBalance.newAllianceCost, String.Empty);
			CannotBeDoneGenericPopup.instance.Activate(LS.Get("w.generic.title.error"), LS.Get("w.generic.text.error"));
		}
		RefreshTabs();
	}

	public void EditAllianceDone(JSONObject result)
	{
		int fail = FailCode(result);
		// A null result (500) keeps needToSave so the edit is sent again; codes above 500 drop it
		// and force a reload of my alliance instead.
		if (fail != 500) needToSave = false;
		if (fail > 500) myAllianceLoadedAt = 1;
	}

	public void NameCheckDone(string name, JSONObject result)
	{
		// The pending name is cleared only if it still matches, so a newer name typed meanwhile is
		// still checked.
		if (name == nameChecked) nameChecked = null;
		int fail = FailCode(result);
		joinTab.NameCheckDone(fail == 0);
	}

	public void JoinAllianceDone(JSONObject json)
	{
		int fail = FailCode(json);
		if (fail == 0)
		{
			Alliance a = Alliance.Deserialize(master, json.GetObject("guild"), null);
			Joined(a);
			GoToTab(Tab.home);
		}
		else
		{
			allianceToJoin = null;
			CannotBeDoneGenericPopup.instance.Activate(LS.Get("w.generic.title.error"), LS.Get("w.generic.text.error"));
		}
	}

	public void LeaveAllianceDone(bool ok)
	{
		if (ok) needToLeave = false;
		RefreshTabs();
	}

	public void GetLeaderboardDone(JSONObject obj)
	{
		if (obj != null)
		{
			if (Alliance.my != null) Alliance.my.rank = obj.GetInt("playerGuildPosition");
			JSONArray arr = obj.GetArray("guilds");
			if (arr != null)
			{
				List<Alliance> alliances = new List<Alliance>();
				for (int i = 0; i < arr.Length; ++i)
				{
					Alliance a = Alliance.Deserialize(master, arr[i].Obj, null);
					alliances.Add(a);
				}
				// The request flag and timestamp are updated only when a "guilds" array arrived;
				// otherwise isGettingLeaderboard stays set and the request repeats.
				isGettingLeaderboard = false;
				leaderboard = alliances.ToArray();
				leaderboardLoadedAt = master.meta.ServerTimeNow();
				othersTab.PopulateAllianceList(leaderboard);
			}
		}
	}

	public void SearchAlliancesDone(string searchString, JSONObject json)
	{
		if (json != null)
		{
			JSONArray arr = json.GetArray("guilds");
			if (arr != null)
			{
				List<Alliance> alliances = new List<Alliance>();
				for (int i = 0; i < arr.Length; ++i)
				{
					Alliance a = Alliance.Deserialize(master, arr[i].Obj, null);
					alliances.Add(a);
				}
				// An empty search string marks the recommended list requested by RunBackendOp; any
				// other string answers a user search.
				if (string.IsNullOrEmpty(searchString))
				{
					recommended = alliances;
					if (NanoMeta.debugLogging) Debug.Log("-- Got " + recommended.Count + " recommended guilds");
					recommendedLoadedAt = master.meta.ServerTimeNow();
					joinTab.PopulateRecommended();
				}
				else
				{
					searchPattern = null;
					othersTab.PopulateAllianceList(alliances.ToArray());
				}
			}
		}
	}

	public void MemberOpDone(MemberOp op, bool ok)
	{
		// On failure the op stays at the head of the queue and is sent again.
		if (ok)
		{
			if (memberOps.Count > 0) memberOps.RemoveAt(0);
			this.myAllianceLoadedAt = 1; // kick off refresh
		}
	}

	public void DonateHacksDone(JSONObject result, DonateOp op)
	{
		// The head donation is dropped whatever the result; 600 clears Alliance.my, and any other
		// result is read as fresh data for my alliance.
		if (donateOps.Count > 0) donateOps.RemoveAt(0);
		int fail = FailCode(result);
		if (fail == 600) Alliance.my = null;
		else AllianceLoaded(result, null);
		RefreshTabs();
	}

	public bool IsCreatingAlliance()
	{
		return this.allianceToCreate != null;
	}

	public void InitiateCreateAlliance(string name, int minLevel)
	{
		if (!IsCreatingAlliance())
		{
			this.allianceToCreate = new Alliance();
			this.allianceToCreate.name = name;
			this.allianceToCreate.minLevelToJoin = minLevel;
			this.allianceToCreate.description = String.Empty;
			loadingPanel.SetActive(true);
		}
	}

	public void InitiateIsNameOkay(string name)
	{
		this.nameChecked = name;
	}

	public void InitiateGetDetails(Alliance stub)
	{
		this.allianceToFill = stub;
	}

	public bool IsSearching()
	{
		return this.searchPattern != null;
	}

	public void InitiateSearchAlliances(string namePattern)
	{
		this.searchPattern = namePattern;
	}

	public void InitiateJoinAlliance(Alliance a)
	{
		if (a != null && a != Alliance.my && this.allianceToJoin == null)
		{
			loadingPanel.SetActive(true);
			this.allianceToJoin = a;
			this.needToSave = false;
		}
	}

	/// <summary>
	/// Returns false while a cached leaderboard is fresh: loaded at 1000 with the window open,
	/// requests before 1300 are refused.
	/// </summary>
	public bool InitiateGetleaderboard()
	{
		int now = master.meta.ServerTimeNow();
		bool windowOpen = master.popups.IsActive(PopupId.alliance);
		if (leaderboard != null)
		{
			if (now < (leaderboardLoadedAt + (windowOpen ? reloadLeaderboardDelay : reloadLeaderboardDelayInBackground))) return false;
		}
		isGettingLeaderboard = true;
		return true;
	}

	/// <summary>
	/// Alliance.my is cleared at once so the UI shows the join screen while the leave request is
	/// still pending.
	/// </summary>
	public void LeaveAlliance()
	{
		if (Alliance.my != null)
		{
			Alliance.my = null;
			this.needToLeave = true;
			this.needToSave = false;
			this.allianceToJoin = null;
		}
		RefreshTabs();
	}

	public void UpdateMyAlliance()
	{
		this.needToSave = true;
		RefreshTabs();
	}

	/// <summary>
	/// Member edits update local data at once and queue an op; RunBackendOp sends the queue one op
	/// at a time in order.
	/// </summary>
	public void KickPlayer(NanoOtherPlayer plr)
	{
		memberOps.Add(new MemberOp(MemberOp.Op.kick, plr));
		Alliance.my.members.Remove(plr);
		RefreshTabs();
	}

	public void DemotePlayer(NanoOtherPlayer plr)
	{ 
		memberOps.Add(new MemberOp(MemberOp.Op.demote, plr));
		plr.allianceRank = 0;
		RefreshTabs();
	}

	public void PromotePlayer(NanoOtherPlayer plr)
	{
		memberOps.Add(new MemberOp(MemberOp.Op.promote, plr));
		plr.allianceRank++;
		if (plr.allianceRank == 2) Alliance.myRank = 1;
		RefreshTabs();
	}

	/// <summary>
	/// The player's share is added locally right away; the guild share is queued as a donation for
	/// RunPriorityBackendOp.
	/// </summary>
	public void BoughtHacks(HackForSale sale, HackForSale.Package package)
	{
		NanoPart.AddPart(sale.hackPartNo, package.forMe);
		if (package.forGuild > 0) donateOps.Add(new DonateOp(sale.hackPartNo, package.forGuild));
		RefreshTabs();
	}

	public enum Tab 
	{
		home, 
		hacks,
		activity,
		rank
	};
}
