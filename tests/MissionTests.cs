using System.Linq;
using UnityEngine;
using Xunit;

// Achievements and daily missions, from the missions window (the main menu that leads there pops
// itself: not genuine).
public class MissionTests : GameTest
{
	[Fact]
	public void FulfilledAchievementIsClaimedForItsTokensOnce()
	{
		NanoMainLoop loop = Show(Start());
		Achievement achievement = Achievement.achievements.First(a => a.Fulfilled() && !a.Claimed());
		MissionRow row = Row(LS.ToMyUpper(achievement.TitleName()));
		Assert.True(row.claimContent.activeSelf);
		int tokens = loop.pdata.tokens;
		row.ClaimClicked();
		row.ClaimClicked();

		Assert.Equal(tokens + achievement.tokenReward, loop.pdata.tokens);
		Assert.True(achievement.Claimed());
		Assert.True(row.claimedContent.activeSelf);
	}

	[Fact]
	public void FulfilledDailyMissionIsClaimedAndLeavesTheListWhenTheWindowCloses()
	{
		NanoMainLoop loop = Start();
		MissionProgress mission = loop.pdata.openDailyMissions[0];
		// as the battles it counts would leave it
		mission.progress = mission.mission.targetNumber;
		Show(loop);
		MissionRow row = Row(LS.ToMyUpper(mission.mission.Name()));
		int tokens = loop.pdata.tokens;
		row.ClaimClicked();
		Assert.Equal(tokens + mission.mission.tokenReward, loop.pdata.tokens);
		Assert.True(row.claimedContent.activeSelf);

		MissionWindow.instance.CloseMeClick();
		Frames(10);
		Assert.DoesNotContain(mission, loop.pdata.openDailyMissions);
	}

	[Fact]
	public void SwappedDailyMissionMakesRoomForANewOneAfterAFullPeriod()
	{
		NanoMainLoop loop = Start();
		// missions are drawn at random and a draw may find none; fill the list as the next periods would
		for (int i = 0; i < 50 && loop.pdata.openDailyMissions.Count < Config.MetaBalance.maxOpenDailyMissions; i++)
			MetaMission.AddDailyMission(loop.pdata, loop.pdata.openDailyMissions, loop.pdata.lastOpenMapNo);
		Show(loop);
		MissionProgress mission = loop.pdata.openDailyMissions[0];
		Row(LS.ToMyUpper(mission.mission.Name())).ReplaceClicked();
		Frames(10);
		EnginePlayer.FindActive<ConfirmGenericPopup>().Single().ConfirmClicked();
		// read in the frame of the swap: the server's second may tick over in the frames after it
		Assert.Equal(Config.MetaBalance.dailyMissionsRecreateTime, loop.pdata.SecondsToNextDaily(NanoMeta.instance.ServerTimeNow()));
		Frames(10);

		Assert.DoesNotContain(mission, loop.pdata.openDailyMissions);
		Assert.Equal(Config.MetaBalance.maxOpenDailyMissions - 1, loop.pdata.openDailyMissions.Count);
		// the empty slot counts down to it
		Assert.True(MissionWindow.instance.dailyMissions.GetCollection<MissionRow>()[Config.MetaBalance.maxOpenDailyMissions - 1].timerContent.activeSelf);
	}

	// An open win-with-hero daily keeps its hero while new dailies are drawn beside it, and is
	// not drawn a second time.
	[Fact]
	public void WinWithHeroDailyKeepsItsHeroAsNewOnesAreDrawn()
	{
		NanoMainLoop loop = Start();
		var open = loop.pdata.openDailyMissions;
		open.Clear();
		for (int i = 0; i < 100 && !open.Any(p => p.mission.mtype == MetaMission.Type.winWithHero); i++) {
			open.Clear();
			MetaMission.AddDailyMission(loop.pdata, open, loop.pdata.lastOpenMapNo);
		}
		MissionProgress hero = open.Single(p => p.mission.mtype == MetaMission.Type.winWithHero);
		NanoBotModel model = hero.mission.botModel;
		for (int i = 0; i < 200; i++) {
			MetaMission.AddDailyMission(loop.pdata, open, loop.pdata.lastOpenMapNo);
			Assert.Same(model, hero.mission.botModel);
			Assert.Single(open, p => p.mission == hero.mission);
			open.RemoveRange(1, open.Count - 1);
		}
	}

	// A player past the tutorial with progress (achievements fulfilled, daily missions open), started
	// anew on its save.
	static NanoMainLoop Start()
	{
		return StartWithSave(pdata => {
			pdata.SkipTutorial();
			pdata.UnlockAll();
		});
	}

	static NanoMainLoop Show(NanoMainLoop loop)
	{
		loop.popups.Show(PopupId.achievements, false);
		Frames(10);
		return loop;
	}

	static MissionRow Row(string title)
	{
		return EnginePlayer.FindActive<MissionRow>().First(r => r.missionTitle.text == title);
	}
}
