/*
 * Displays one row of the mission list: an Achievement, a MissionProgress or an empty slot. Each
 * Init overload stores its own source, nulls the other, and shows one of three states: claimed,
 * claimable, or in progress with a pie fill. An empty slot flagged lastAfter becomes a timer, and
 * Update rewrites the countdown to the next daily every frame. ClaimClicked hands the fulfilled
 * source to MissionWindow and re-inits the row. ReplaceClicked asks for confirmation before
 * MissionWindow replaces the mission.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionRow : MonoBehaviour {

	// Set by inspector
	public GameObject timerContent;
    public Text timerLabel;
    public GameObject activeContent;
    public GameObject claimedContent;
	public GameObject claimContent;
    public GameObject progressContent;
    public GameObject highlightNew;
    public Text missionTitle;
    public Text missionDescription;
    public Image progressPieImage;
    public GameObject rewardContent;
    public Text rewardLabel;
	public Button replaceButton;

    bool isTimer;
	MissionProgress sourceMission;
    Achievement sourceAchievement;

	/// <summary>
	/// The countdown uses the meta server time rather than the device clock and is recomputed every
	/// frame only while isTimer is set.
	/// </summary>
	void Update() {
		if (isTimer) {
			NanoMainLoop nano = NanoMainLoop.instance;
			long seconds = nano.pdata.SecondsToNextDaily(nano.meta.ServerTimeNow());
			timerLabel.text = PUtils.CooldownToString(seconds);
		}
	}

    public void Init(Achievement a) {
        // An achievement row never turns on the timer; this overload does not touch timerContent.
        isTimer = false;
        sourceAchievement = a;
        sourceMission = null;

        activeContent.SetActive(true);
        missionTitle.text = LS.ToMyUpper(a.TitleName());
        missionDescription.text = a.Description();
        rewardContent.SetActive(true);
        rewardLabel.text = a.tokenReward.ToString();

        if (a.Claimed()) {
            claimedContent.SetActive(true);
			claimContent.SetActive(false);
            progressContent.SetActive(false);
        } else if (a.Fulfilled()) {
            claimedContent.SetActive(false);
			claimContent.SetActive(true);
            progressContent.SetActive(false);
        } else {
            claimedContent.SetActive(false);
			claimContent.SetActive(false);
            progressContent.SetActive(true);
            progressPieImage.fillAmount = PieFill(a.progress, a.target);
        }
    }

    /// <summary>
    /// Values below 1 give an empty pie. Otherwise the ratio is clamped to 0.01–0.99, so a started
    /// task always shows a sliver and never looks full. For example, 3 of 10 gives 0.3, 12 of 10
    /// gives 0.99 and 0 gives 0.
    /// </summary>
    float PieFill(int val, int full) {
        if (val < 1) {
            return 0f;
        }
        return Mathf.Clamp((float)val / (float)full, 0.01f, 0.99f);
    }

    public void Init(MissionProgress mp, bool lastAfter = false) {
		sourceMission = mp;
        sourceAchievement = null;
        // A null mission makes an empty slot, and only a slot flagged lastAfter shows the daily
        // countdown.
        if (mp == null) {
			activeContent.SetActive(false);
            isTimer = lastAfter;
		} else {
			isTimer = false;
			activeContent.SetActive(true);
			missionTitle.text = LS.ToMyUpper(mp.mission.Name());
			missionDescription.text = mp.mission.Description();
			// The reward block is hidden when the token reward is zero or negative.
			if (mp.mission.tokenReward > 0) {
				rewardContent.SetActive(true);
				rewardLabel.text = mp.mission.tokenReward.ToString();
			} else {
				rewardContent.SetActive(false);
			}
			if (mp.state == MissionProgress.State.claimed) {
				claimedContent.SetActive(true);
				claimContent.SetActive(false);
				progressContent.SetActive(false);
			} else if (mp.Fulfilled(false)) {
				claimedContent.SetActive(false);
				claimContent.SetActive(true);
				progressContent.SetActive(false);
			} else {
				claimedContent.SetActive(false);
				claimContent.SetActive(false);
				progressContent.SetActive(true);
				progressPieImage.fillAmount = PieFill(mp.progress, mp.mission.targetNumber);
			}
			// The highlight is read before MarkAsSeen, so a fresh mission is highlighted on this
			// display and not afterwards.
			highlightNew.SetActive(mp.state == MissionProgress.State.fresh);
			mp.MarkAsSeen();
    	}

        // timerContent is optional, so rows without a timer skip this step.
        if (timerContent != null) {
    	    timerContent.SetActive(isTimer);
        }
    }

    public void ClaimClicked() {
        // The achievement is checked first. After the claim, the row re-inits from the same source
        // to show the claimed state.
        if (sourceAchievement != null && sourceAchievement.Fulfilled()) {
            MissionWindow.instance.AchievementClaimed(sourceAchievement);
			Init(sourceAchievement);
        } else if (sourceMission != null && sourceMission.Fulfilled()) {
			MissionWindow.instance.MissionClaimed(sourceMission);
			Init(sourceMission);
		}
    }

	public void ReplaceClicked() {
		if (sourceMission != null) {
            // Only missions can be replaced; DiscardConfirmed is passed as the callback that runs
            // on confirmation.
            ConfirmGenericPopup.instance.Activate(LS.Get("w.missions.title.discard_confirmation"), LS.Get("w.missions.text.discard_confirmation"), DiscardConfirmed);
		}
	}

	public void DiscardConfirmed() {
		MissionWindow.instance.ReplaceMission(sourceMission);
	}
}
