/*
 * Main-menu tile for missions. While unlocked, it refreshes the daily missions and the ready badge
 * at most once for each increase in server time. The badge shows the number of fulfilled missions,
 * or "!" when none are fulfilled but fresh missions exist outside the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionsTile : MenuTile
{
	public GameObject missionsReadyIndicator;
	public Text missionsReadyCountLabel;

	int lastStamp;

	void OnEnable()
	{
		// Resetting to zero makes the first unlocked Update refresh whenever the server time is
		// above zero.
		lastStamp = 0;
		missionsReadyIndicator.SetActive (false);
		SetLocked (master == null || master.pdata.MissionsLocked ());
	}

	void Update()
	{
		// A locked tile (as one enabled before the main loop exists) reads no time.
		int stampNow = locked ? lastStamp : master.meta.ServerTimeNow ();

		if (! locked && stampNow > lastStamp) {
			master.pdata.RefreshDailyMissions (stampNow);

			int numDone = master.pdata.FulfilledMissions ();
			missionsReadyIndicator.SetActive (numDone > 0 || (!master.pdata.InTutorial() && master.pdata.FreshMissions() > 0));
			// For example, two fulfilled missions show "2"; with none fulfilled, the indicator
			// only appears through fresh missions and the label reads "!".
			missionsReadyCountLabel.text = numDone > 0 ? numDone.ToString() : "!";

			lastStamp = stampNow;
		}
	}

	public override void Clicked()
	{
		if (! locked) {
			if (master.popups.IsActive(PopupId.mainMenu)) {
				master.popups.Show (PopupId.achievements, false);
			}
		} else {
			GenericPopup.instance.Activate (LS.Get ("w.locked.generic.title"), LS.Get ("w.locked.achievements.text"));
		}
	}
}
