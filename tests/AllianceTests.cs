using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

// Alliances, from the alliance window (the main menu that leads there pops itself: not genuine).
// Each test's players share the backend stand-in's data folder; a player is started again by its number.
public class AllianceTests : GameTest
{
	[Fact]
	public void AllianceFoundedByOnePlayerIsFoundAndJoinedByAnother()
	{
		StartPlayer("Alice");
		NanoMainLoop loop = NanoMainLoop.instance;
		// Read before founding, so the check below sees exactly newAllianceCost taken off and
		// nothing else.
		int tokens = loop.pdata.tokens;
		Found("Iron Wolves");
		Assert.Equal("Iron Wolves", Alliance.my.name);
		Assert.Equal(tokens - Config.MetaBalance.newAllianceCost, loop.pdata.tokens);

		StartPlayer("Bob");
		AllianceWindow.instance.Activate();
		// Single also proves Bob, who has no alliance, is shown exactly one row: the one alliance
		// that exists.
		AllianceInfoRow row = EnginePlayer.FindActive<AllianceInfoRow>().Single();
		Assert.Equal("Iron Wolves", row.nameLabel.text);
		row.InfoClicked();
		// The info page is filled from a backend answer, so it must settle before Join is clicked.
		Settle();
		EnginePlayer.FindActive<AllianceInfoPage>().Single().JoinClicked();
		Settle();

		// Members sorts the aliases, so the order of joining does not matter here.
		Assert.Equal(new[] { "Alice", "Bob" }, Members());
		Assert.Equal("Iron Wolves", EnginePlayer.FindActive<AllianceInfoPage>().Single().nameLabel.text);
	}

	[Fact]
	public void NameTakenCannotBeFounded()
	{
		StartPlayer("Alice");
		Found("Iron Wolves");
		StartPlayer("Bob");
		AllianceWindow.instance.Activate();
		JoinAllianceTab tab = AllianceWindow.instance.joinTab;
		// Lower case on purpose: a name that differs only in case must still count as taken.
		tab.allianceNameInput.text = "iron wolves";
		tab.StoppedTypingAllianceName();
		Settle();

		// Both indicators are checked, so a window that showed both, or neither, would fail.
		Assert.True(tab.nameUnavailable.activeSelf);
		Assert.False(tab.nameAvailable.activeSelf);
	}

	[Fact]
	public void FoundingRefusedByTheBackendGivesTheTokensBack()
	{
		StartPlayer("Alice");
		NanoMainLoop loop = NanoMainLoop.instance;
		int tokens = loop.pdata.tokens;
		AllianceWindow.instance.Activate();
		JoinAllianceTab tab = AllianceWindow.instance.joinTab;
		tab.allianceNameInput.text = "Iron Wolves";
		tab.StoppedTypingAllianceName();
		Settle();
		tab.CreateClicked();
		// Ten frames let the confirm popup appear; before it is confirmed, a new login's player
		// takes the name on the backend, so the client's own create is refused.
		Frames(10);
		// Meanwhile another player founds one of that name.
		JSONObject args = new JSONObject();
		args.Add("name", "Iron Wolves");
		Request("guildCreate", Request("login").GetString("playerId"), args);
		EnginePlayer.FindActive<ConfirmGenericPopup>().Single().ConfirmClicked();
		Settle();

		Assert.Null(Alliance.my);
		// Equal to the count before founding, so whatever confirming charged has been returned.
		Assert.Equal(tokens, loop.pdata.tokens);
		Assert.True(loop.popups.IsActive(PopupId.cannotBeDoneGenericPopup));
	}

	[Fact]
	public void SearchListsTheAlliancesWhoseNameHoldsIt()
	{
		StartPlayer("Alice");
		Found("Iron Wolves");
		StartPlayer("Bob");
		Found("Night Owls");
		AllianceWindow.instance.Activate(AllianceWindow.Tab.rank);
		Settle();
		// Rows are filtered by parent so that only the others tab's list counts, not rows
		// elsewhere in the window.
		Assert.Equal(2, EnginePlayer.FindActive<AllianceInfoRow>().Count(r => r.transform.parent == AllianceWindow.instance.othersTab.allianceRowsCollection.transform));
		// "WOL" is found in "Iron Wolves" but not in "Night Owls", so one row also shows the
		// search ignores case.
		AllianceWindow.instance.othersTab.allianceNameInput.text = "WOL";
		AllianceWindow.instance.othersTab.SearchClicked();
		Settle();

		Assert.Equal(new[] { "Iron Wolves" }, EnginePlayer.FindActive<AllianceInfoRow>()
			.Where(r => r.transform.parent == AllianceWindow.instance.othersTab.allianceRowsCollection.transform).Select(r => r.nameLabel.text));
	}

	[Fact]
	public void JoiningAnotherAllianceLeavesTheFirst()
	{
		StartPlayer("Alice");
		Found("Iron Wolves");
		string bob = StartPlayer("Bob");
		Found("Night Owls");
		AllianceWindow.instance.Activate(AllianceWindow.Tab.rank);
		Settle();
		EnginePlayer.FindActive<AllianceInfoRow>().Single(r => r.nameLabel.text == "Iron Wolves").InfoClicked();
		Settle();
		EnginePlayer.FindActive<AllianceInfoPage>().Single().JoinClicked();
		// Bob is already in Night Owls, so Join first asks for confirmation, which needs frames to
		// appear.
		Frames(10);
		EnginePlayer.FindActive<ConfirmGenericPopup>().Single().ConfirmClicked();
		Settle();

		Assert.Equal("Iron Wolves", Alliance.my.name);
		Assert.Equal(new[] { "Alice", "Bob" }, Members());
		// The backend has Bob in Iron Wolves only: Night Owls, left empty, is gone.
		Restart(bob);
		Assert.Equal("Iron Wolves", Alliance.my.name);
		// "o" occurs in both names, so a single result proves Night Owls no longer exists on the
		// backend.
		Assert.Equal(new[] { "Iron Wolves" }, Search("o").Select(g => g.Obj.GetString("name")));
	}

	[Fact]
	public void RefusedJoinShowsTheErrorOnceAndIsNotSentAgain()
	{
		string alice = StartPlayer("Alice");
		Found("Iron Wolves");
		StartPlayer("Bob");
		NanoMainLoop loop = NanoMainLoop.instance;
		AllianceWindow.instance.Activate();
		EnginePlayer.FindActive<AllianceInfoRow>().Single().InfoClicked();
		Settle();
		// Meanwhile its only member leaves: the alliance is gone.
		Request("guildLeave", alice);
		EnginePlayer.FindActive<AllianceInfoPage>().Single().JoinClicked();
		Settle();
		Assert.True(loop.popups.IsActive(PopupId.cannotBeDoneGenericPopup));
		CannotBeDoneGenericPopup.instance.CloseMeClick();
		Frames(120);

		Assert.False(loop.popups.IsActive(PopupId.cannotBeDoneGenericPopup));
		Assert.Null(Alliance.my);
	}

	[Fact]
	public void LeavingFromOnesOwnRowEndsTheMembership()
	{
		StartPlayer("Alice");
		Found("Iron Wolves");
		string bob = StartPlayer("Bob");
		// Bob has no alliance, so the only alliance listed is Iron Wolves.
		JoinFirstRecommended();
		EnginePlayer.FindActive<AllianceMemberRow>().Single(r => r.playerAliasLabel.text == "Bob").LeaveClicked();
		Settle();

		Assert.Null(Alliance.my);
		// Leaving brings the window back to the tab for joining or founding.
		Assert.True(AllianceWindow.instance.joinTab.gameObject.activeSelf);
		Restart(bob);
		Assert.Null(Alliance.my);
		// The backend still has the alliance, with only Alice left in it.
		Assert.Equal(1, Search("Iron").Single().Obj.GetInt("membersSize"));
	}

	[Fact]
	public void LeaderPromotesAMemberThenHandsOverTheLead()
	{
		string alice;
		string bob = BobJoinsAlice(out alice);

		PlayerDetailsPopup details = ShowMember("Bob");
		// For a plain member, promotion is offered and handing over the lead is not.
		Assert.True(details.promotePlayerContainer.activeSelf);
		Assert.False(details.makeLeaderContainer.activeSelf);
		details.PromotePlayerClicked();
		Settle();
		// The popup is opened again to read the state after the promotion settled.
		details = ShowMember("Bob");
		Assert.True(details.makeLeaderContainer.activeSelf);
		details.MakeLeaderClicked();
		Frames(10);
		EnginePlayer.FindActive<ConfirmGenericPopup>().Single().ConfirmClicked();
		Settle();
		// After handing over, Alice keeps rank 1; Bob, checked from his own restart, has 2, so
		// here 0 is a member, 1 an officer and 2 the leader.
		Assert.Equal(1, Alliance.myRank);

		Restart(bob);
		Assert.Equal(2, Alliance.myRank);
		Assert.Equal(1, Alliance.my.FindMember(alice).allianceRank);
		Assert.True(Alliance.my.CanEdit());
	}

	[Fact]
	public void LeaderDemotesAnOfficer()
	{
		string alice;
		string bob = BobJoinsAlice(out alice);
		ShowMember("Bob").PromotePlayerClicked();
		Settle();
		PlayerDetailsPopup details = ShowMember("Bob");
		Assert.True(details.demotePlayerContainer.activeSelf);
		details.DemotePlayerClicked();
		Settle();

		// Restarting Alice reloads the alliance from the backend, so rank 0 shows the demotion was
		// stored.
		Restart(alice);
		Assert.Equal(0, Alliance.my.FindMember(bob).allianceRank);
	}

	[Fact]
	public void KickedMemberIsToldOnOpeningTheAllianceWindow()
	{
		string alice;
		string bob = BobJoinsAlice(out alice);
		ShowMember("Bob").KickPlayerClicked();
		Settle();
		Assert.Equal(new[] { "Alice" }, Members());

		// Bob's client learns of the kick only when it loads again.
		NanoMainLoop loop = Restart(bob);
		Assert.Null(Alliance.my);
		Assert.True(AllianceWindow.instance.ShouldAlert());
		AllianceWindow.instance.Activate();
		Settle();
		Assert.True(loop.popups.IsActive(PopupId.cannotBeDoneGenericPopup));
		// The popup's title is upper-cased by LS.ToMyUpper, so the expected text goes through it
		// too.
		Assert.Equal(LS.ToMyUpper(LS.Get("w.alliance.title.kicked_out")), CannotBeDoneGenericPopup.instance.titleLabel.text);
	}

	[Fact]
	public void LeaderEditsTheDescriptionAndTheMinimumLevel()
	{
		StartPlayer("Alice");
		Found("Iron Wolves");
		EnginePlayer.FindActive<AllianceInfoPage>().Single().EditClicked();
		Settle();
		EditAlliancePopup edit = EnginePlayer.FindActive<EditAlliancePopup>().Single();
		edit.descriptionInput.text = "We hunt at night";
		edit.minLevelSlider.value = 9;
		edit.SaveClicked();
		Settle();

		// A player below that level is recommended it no more, and finds it asking for level 9.
		StartPlayer("Bob");
		Assert.Empty(AllianceWindow.instance.recommended);
		JSONObject found = Search("Iron").Single().Obj;
		Assert.Equal(9, found.GetInt("minLevel"));
		JSONObject args = new JSONObject();
		args.Add("guildId", found.GetString("id"));
		// The description is read from the backend's guild request for the id the search gave.
		Assert.Equal("We hunt at night", Request("guild", NanoMeta.instance.playerId, args).GetObject("guild").GetString("description"));
	}

	[Fact]
	public void HacksBoughtForTheAllianceAreClaimedOnceByTheOtherMembers()
	{
		string alice;
		string bob = BobJoinsAlice(out alice);
		NanoMainLoop loop = NanoMainLoop.instance;
		HackForSale sale = NanoMeta.instance.guildHacks[0];
		// The first package that both costs tokens and gives parts to the other members.
		HackForSale.Package pack = sale.packages.First(p => p.forGuild > 0 && p.tokenCost > 0);
		int tokens = loop.pdata.tokens;
		AllianceWindow.instance.Activate(AllianceWindow.Tab.hacks);
		// Icons follow the order of guildHacks, so the first opens guildHacks[0], the sale chosen
		// above.
		EnginePlayer.FindActive<PartIcon>().First().OnPointerClick(null);
		Frames(10);
		// Package buttons follow sale.packages, so the index of pack picks its button.
		EnginePlayer.FindActive<HackPackageButton>().ElementAt(System.Array.IndexOf(sale.packages, pack)).PurchaseClicked();
		Settle();
		Assert.Equal(tokens - pack.tokenCost, loop.pdata.tokens);
		// The buyer gets the forMe share; the others get forGuild each.
		Assert.Equal(pack.forMe, NanoPart.PartCount(sale.hackPartNo));

		loop = Restart(bob);
		Assert.True(AllianceWindow.instance.ShouldAlert());
		AllianceWindow.instance.Activate();
		Settle();
		Assert.True(loop.popups.IsActive(PopupId.allianceHacksClaimed));
		Assert.Equal("Alice", EnginePlayer.FindActive<HackDonationRow>().Single().donaterName.text);
		// Bob has received forGuild parts on opening the window, with Alice named as the giver.
		Assert.Equal(pack.forGuild, NanoPart.PartCount(sale.hackPartNo));
		EnginePlayer.FindActive<AllianceHacksClaimPopup>().Single().CloseMeClick();
		Settle();

		Restart(bob);
		Assert.False(AllianceWindow.instance.ShouldAlert());
		// A second restart neither alerts nor adds parts again: the gift is claimed once.
		Assert.Equal(pack.forGuild, NanoPart.PartCount(sale.hackPartNo));
	}

	[Fact]
	public void HackAboveTheAllianceLevelOnlyShowsItsTip()
	{
		StartPlayer("Alice");
		Found("Iron Wolves");
		NanoMainLoop loop = NanoMainLoop.instance;
		AllianceWindow.instance.Activate(AllianceWindow.Tab.hacks);
		// The first hack whose required level is above the new alliance's level.
		HackForSale locked = NanoMeta.instance.guildHacks.First(h => h.requiredLevelToBuy > Alliance.my.level);
		EnginePlayer.FindActive<PartIcon>().ElementAt(System.Array.IndexOf(NanoMeta.instance.guildHacks, locked)).OnPointerClick(null);
		Frames(10);

		// No purchase popup opens: the alliance window stays on top and only the info overlay
		// names the hack.
		Assert.True(loop.popups.IsActive(PopupId.alliance));
		Assert.Equal(LS.ToMyUpper(NanoPart.Name(locked.hackPartNo)), loop.infoOverlay.partTitle.text);
	}

	[Fact]
	public void NewAllianceLevelIsShownOnceWhenTheWindowOpens()
	{
		string alice = StartPlayer("Alice");
		Found("Iron Wolves");
		// Its points reach level 2 (as an arena season's end would give them).
		EditServer("guilds", guilds => guilds.Single().Value["points"] = 200);
		NanoMainLoop loop = Restart(alice);
		Assert.True(AllianceWindow.instance.ShouldAlert());
		AllianceWindow.instance.Activate();
		Settle();
		Assert.True(loop.popups.IsActive(PopupId.newAllianceLevelPopup));
		EnginePlayer.FindActive<NewAllianceLevelPopup>().Single().DismissClicked();
		Settle();

		// Dismissing the notice stores 2 as the last level seen, which ShouldAlert compares with.
		Assert.Equal(2, loop.pdata.lastKnownGuildLevel);
		Assert.False(AllianceWindow.instance.ShouldAlert());
		// Closing the notice saved the level seen: not shown again at the next start.
		Restart(alice);
		Assert.False(AllianceWindow.instance.ShouldAlert());
	}

	// A player past the tutorial with three elites (alliances unlocked), tokens and an alias, started
	// anew on its save; returns its player number.
	static string StartPlayer(string alias)
	{
		// Removed so this start does not carry on as the player started before it.
		PlayerPrefs.DeleteKey("playerId");
		StartWithSave(pdata => {
			pdata.SkipTutorial();
			pdata.UnlockAll();
			NanoMeta.instance.UpdateAlias(alias);
		});
		return NanoMeta.instance.playerId;
	}

	// Alice founds Iron Wolves and Bob joins it; then Alice's game is started again, on the alliance
	// window. Bob's number.
	static string BobJoinsAlice(out string alice)
	{
		alice = StartPlayer("Alice");
		Found("Iron Wolves");
		string bob = StartPlayer("Bob");
		JoinFirstRecommended();
		// Alice's game is started again so that it loads Bob as a member.
		Restart(alice);
		AllianceWindow.instance.Activate();
		Settle();
		return bob;
	}

	static void Settle()
	{
		// Two frames let clicks send their requests, the wait covers every answer, and the last
		// ten frames, a third of a second, let popups and rows appear.
		Frames(2);
		RunUntil(() => !NanoMeta.instance.Busy());
		Frames(10);
	}

	static void Found(string name)
	{
		AllianceWindow.instance.Activate();
		JoinAllianceTab tab = AllianceWindow.instance.joinTab;
		tab.allianceNameInput.text = name;
		tab.StoppedTypingAllianceName();
		Settle();
		// Fails here if the name is taken, rather than later at the confirm popup.
		Assert.True(tab.nameAvailable.activeSelf);
		tab.CreateClicked();
		Frames(10);
		EnginePlayer.FindActive<ConfirmGenericPopup>().Single().ConfirmClicked();
		Settle();
	}

	static void JoinFirstRecommended()
	{
		AllianceWindow.instance.Activate();
		// A player with no alliance is shown recommended ones; the first is taken.
		EnginePlayer.FindActive<AllianceInfoRow>().First().InfoClicked();
		Settle();
		EnginePlayer.FindActive<AllianceInfoPage>().Single().JoinClicked();
		Settle();
	}

	static PlayerDetailsPopup ShowMember(string alias)
	{
		// Single also proves exactly one member row carries that alias.
		EnginePlayer.FindActive<AllianceMemberRow>().Single(r => r.playerAliasLabel.text == alias).InfoClicked();
		Frames(10);
		return EnginePlayer.FindActive<PlayerDetailsPopup>().Single();
	}

	static string[] Members()
	{
		return Alliance.my.members.Select(m => m.alias).OrderBy(a => a).ToArray();
	}

	// What the backend answers to a search.
	static JSONArray Search(string pattern)
	{
		JSONObject args = new JSONObject();
		args.Add("pattern", pattern);
		// Asked as the current player, so it shows what the backend holds, not what the client has
		// cached.
		return Request("guildSearch", NanoMeta.instance.playerId, args).GetArray("guilds");
	}
}
