/*
 * Highscore panel whose loading flag stays true while server time reads zero; the flag is
 * rechecked on show and on each ExtraUpdate.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Boomlagoon.JSON;

public class HighscoreWindow : PanelWindow {
	public GameObject loadingDataOverlay;
	public Collection highscoreRows;

	public Image progressBar;
	public Text totalScoreLabel;

	public GameObject tierContainer;
	public Text nextRewardTierLabel;

	bool loading;
	bool awarding;

	public static HighscoreWindow instance;

	public override void Prepare() {
		instance = this;
		base.Prepare();
	}

	protected override void ExtraShow() {
		loading = CheckLoadData();
		Refresh();
	}

	protected override void ExtraUpdate() {
		// Comparing with the previous value makes Refresh run once per change, not on every
		// update.
		var wasLoading = loading;
		loading = CheckLoadData();
		if (wasLoading != loading) {
			Refresh();
		}
	}

	bool CheckLoadData() {
		if (master.meta.ServerTimeNow() == 0) {
			return true;
		}
		return false;
	}

	public void Refresh() {
	}
}
