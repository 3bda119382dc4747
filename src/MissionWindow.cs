/*
 * Lists daily missions and achievements and refreshes them whenever player data reports a change
 * in daily missions based on server time. On show, SlowFill hides both lists, creates the
 * achievement rows on first use, waits one frame, fills the rows and shows the lists again. The
 * claim and replace callbacks forward to player data, and the achievements button opens the Google
 * Play Games UI or starts sign-in.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;

public class MissionWindow : PanelWindow
{
	//////
	//////// Properties
	//////

	public Collection dailyMissions;
	public Collection achievements;

	MissionRow[] achievementRows;

	public GameObject GooglePlayButton;
	public Text GoogleButtonText;

	public static MissionWindow instance;

	//////
	//////// Init
	//////

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	//////
	//////// Refresh
	//////

	protected override void ExtraShow()
	{
		Time.timeScale = 1;
		StartCoroutine(SlowFill());
	}

	protected override void ExtraUpdate()
	{
		if(master.pdata.RefreshDailyMissions(master.meta.ServerTimeNow()))
			Refresh();
	}

	IEnumerator SlowFill()
	{
		dailyMissions.gameObject.SetActive(false);
		achievements.gameObject.SetActive(false);

		// The rows are created once and reused on later showings.
		if(achievementRows == null) achievementRows = achievements.Create<MissionRow>(Achievement.achievements.Length);

		// Waiting one frame lets the newly created rows exist before Refresh fills them.
		yield return null;
		Refresh();
		dailyMissions.gameObject.SetActive(true);
		achievements.gameObject.SetActive(true);
	}

	void Refresh()
	{
		MissionRow[] rows = dailyMissions.GetCollection<MissionRow>();
		// Slots past the open missions receive null, and only the slot at index equal to the open
		// count is flagged; e.g. 2 open of 3 gives missions in slots 0 and 1 and a flagged empty
		// slot 2.
		for(int i=0; i<Config.MetaBalance.maxOpenDailyMissions; i++)
			rows[i].Init(i < master.pdata.openDailyMissions.Count ? master.pdata.openDailyMissions[i] : null, i == master.pdata.openDailyMissions.Count);

		int nextRow = 0;
		// Achievements are placed in passes: fulfilled first, then those that can progress, then
		// claimed ones.
		for(int stage=0; nextRow < achievementRows.Length; stage++)
		{
			for(int i=0; i<Achievement.achievements.Length; i++)
			{
				Achievement a = Achievement.achievements[i];
				if((stage == 0 && a.Fulfilled())
						|| (stage == 1 && a.CanProgress())
						|| (stage == 2 && a.Claimed()))
				{
					achievementRows[nextRow++].Init(a);
				}
			}
		}

		GooglePlayButton.SetActive(true);
		SettingsWindow.instance.SignInButtonRefresh();
	}

	public void HiliteMission(MetaMission mission)
	{
		Debug.Log("Prepare to hilite mission "+mission.Name());
	}

	//////
	//////// Callbacks
	//////

	public void AchievementClaimed(Achievement a)
	{
		a.Claim(master.pdata);
	}

	public void MissionClaimed(MissionProgress mp)
	{
		mp.Claim(master.pdata);
	}

	public void ReplaceMission(MissionProgress mp)
	{
		master.pdata.DiscardMission(master.meta.ServerTimeNow(), mp);
		Refresh();
	}

	public void GPGSAchievementsClicked()
	{
		if (NanoMeta.debugLogging) Debug.Log("GPGS Show Achievements clicked");
		// Shows the achievements screen only when signed in, otherwise starts sign-in through the
		// settings window.
		if(PlayGamesPlatform.Instance.IsAuthenticated())
		{
			Social.ShowAchievementsUI();
		}
		else SettingsWindow.instance.SignInClicked();
	}
}
