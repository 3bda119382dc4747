/*
 * Drives one row of the titan missions list, showing it as locked, fresh, in progress or completed
 * by toggling four containers. InitWithMission or InitAsLocked picks the container and fills its
 * labels. While in progress, Update polls server time each frame and switches to the completed
 * container once the mission reports completion. Setup, collect, skip and discard clicks are
 * ignored while the row slides out or while the titan missions popup is not active. Paid actions
 * go through a confirmation popup whose callback recomputes the price and spends tokens. Discard
 * animates the row off screen and then recreates the mission in place.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class TitanMissionRow : MonoBehaviour
{
	// Inspector
	public GameObject lockedStateContainer;
	public GameObject freshStateContainer;
	public GameObject progressStateContainer;
	public GameObject completedStateContainer;
	public Text freshOrbCostLabel;
	public Text freshTimeCostLabel;
	public Collection rewardIconCollection;
	public Text timeLeftLabel;
	public Text skipTimerCostLabel;
	public Text lockedLabel;
	public Collection titansOnMission;
	public PlanetGraphics planets;

	// Private
	int shownLeft;
	int shownSkipCost;
	Vector3 startPos;
	/// <summary>
	/// True from DoDiscard until ShiftOutDone, so clicks during the slide-out animation are
	/// dropped.
	/// </summary>
	bool shiftingOut;
	/// <summary>
	/// Assigned only in InitWithMission, so the click handlers and Update depend on that call
	/// having happened.
	/// </summary>
	NanoMainLoop master;

	// Mono

	void Start()
	{
		iTween.Init(gameObject);
		shiftingOut = false;
	}

	void Update()
	{
		if (mission == null)
			return;
		// Only the progress state has a live timer; fresh, completed and locked rows do no
		// per-frame work.
		if (progressStateContainer.activeSelf)
		{
			int serverTimeNow = master.meta.ServerTimeNow();
			int timeLeft = mission.GetTimeLeft(serverTimeNow);
			if (timeLeft != shownLeft)
			{
				// A countdown of zero or less shows an empty label instead of a time.
				timeLeftLabel.text = timeLeft > 0? PUtils.CooldownToThreeNumbers(timeLeft) : string.Empty;
				shownLeft = timeLeft;
			}
			// The completed check comes after the label update, so the last remaining time is
			// written before the containers swap and the skip price is no longer refreshed.
			if (mission.state == TitanMission.State.completed)
			{
				progressStateContainer.SetActive(false);
				completedStateContainer.SetActive(true);
				return;
			}
			int costInTokens = Config.MetaBalance.TokenCostOfTimeJumpForMission(timeLeft);
			if (costInTokens != shownSkipCost)
			{
				skipTimerCostLabel.text = costInTokens.ToString();
				shownSkipCost = costInTokens;
			}
		}
	}

	// Public

	public TitanMission mission {get; private set;}

	public void InitWithMission(TitanMission mission)
	{
		master = NanoMainLoop.instance;
		this.mission = mission;

		// Exactly one of fresh, progress or completed is active when the mission is in one of
		// those states; the locked container is always off here.
		freshStateContainer.SetActive(mission.state == TitanMission.State.fresh);
		progressStateContainer.SetActive(mission.state == TitanMission.State.progress);
		completedStateContainer.SetActive(mission.state == TitanMission.State.completed);
		lockedStateContainer.SetActive(false);

		// show reward
		rewardIconCollection.GetFirstObject<RewardTierIcon>().InitAsMissionReward(mission);

		// initial state data
		if (mission.state == TitanMission.State.fresh)
		{
			freshOrbCostLabel.text = mission.cost.ToString();
			freshTimeCostLabel.text = PUtils.CooldownToString(mission.duration, false, true);
			planets.Init(mission.PlanetNo());
		}

		// progress state data
		if (mission.state == TitanMission.State.progress)
		{
			titansOnMission.Clear();
			int count = mission.heroes.Length;
			// Empty hero slots hold NanoBotModel.none and get no icon, so the titan count matches
			// the filled slots only.
			for(int i = 0; i < count; i++)
				if (mission.heroes[i] != NanoBotModel.none)
					titansOnMission.GetNewObject<InventoryIcon>().InitAsBot(mission.heroes[i], false);
			timeLeftLabel.text = string.Empty;
			skipTimerCostLabel.text = string.Empty;
			// Caches are reset after clearing the labels so the next Update writes both regardless
			// of their values.
			shownLeft = -1;
			shownSkipCost = -1;
		}
	}

	public void InitAsLocked(int index, int unlockedElites)
	{
		freshStateContainer.SetActive(false);
		progressStateContainer.SetActive(false);
		completedStateContainer.SetActive(false);
		lockedStateContainer.SetActive(true);
		// The index is shown one-based, so slot index 2 appears as 3 in the text.
		lockedLabel.text = LS.ToMyUpper(LS.Format("w.titan.missions.text.locked", unlockedElites, index + 1));
	}

	public void SetupClicked()
	{
		if (shiftingOut)
			return;
		if (!master.popups.IsActive(PopupId.titanMissions))
			return;

		// Heroes are chosen in the setup window, whose start spends the cash
		TitanMissionSetupWindow.instance.Activate(mission);
	}

	public void CollectClicked()
	{
		if (shiftingOut)
			return;
		if (!master.popups.IsActive(PopupId.titanMissions))
			return;

		TitanMissionCombatWindow.instance.Activate(mission);
	}

	public void SkipTimerClicked()
	{
		if (shiftingOut)
			return;
		if (!master.popups.IsActive(PopupId.titanMissions))
			return;

		int serverTimeNow = master.meta.ServerTimeNow();
		// Nothing happens once the timer has run out.
		int timeLeft = mission.GetTimeLeft(serverTimeNow);
		if (timeLeft > 0)
		{
			// The price quoted in the confirmation is taken at click time; ReallySkip recomputes
			// it because time passes while the popup is open.
			int costInTokens = Config.MetaBalance.TokenCostOfTimeJumpForMission(timeLeft);
			ConfirmGenericPopup.instance.Activate(
				LS.Get("w.titanmissions.title.skip_timer_confirmation"),
				LS.Get("w.titanmissions.text.skip_timer"), ReallySkip, costInTokens);
		}
	}

	public void ReallySkip()
	{
		NanoMainLoop master = NanoMainLoop.instance;
		int serverTimeNow = master.meta.ServerTimeNow();
		int timeLeft = mission.GetTimeLeft(serverTimeNow);
		if (timeLeft > 0)
		{
			int costInTokens = Config.MetaBalance.TokenCostOfTimeJumpForMission(timeLeft);
			// Tokens are charged only if UseTokens succeeds; otherwise the out-of-tokens popup is
			// shown and the mission is left untouched.
			if (master.pdata.UseTokens(costInTokens, AnalyticsHub.SINK_SKIP_MISSION_TIMER))
			{
				master.pdata.titanMissionsTimerSkipped++;
				mission.SkipTimer(serverTimeNow);
			}
			else
			{
				master.popups.Show(PopupId.outOfTokens, true);
			}
		}
	}

	public void DiscardClicked()
	{
		if (shiftingOut)
			return;
		if (!master.popups.IsActive(PopupId.titanMissions))
			return;

		// Missions at or below the free limit are discarded at once in any state; dearer ones can
		// be discarded only while fresh and only after a paid confirmation, and other states fall
		// through with no effect.
		if (mission.cost <= Config.MetaBalance.freeToDiscardCostLimit)
			DoDiscard();
		else if (mission.state == TitanMission.State.fresh)
		{
			int costInTokens = Config.MetaBalance.recreateMissionCost;
			ConfirmGenericPopup.instance.Activate(
				LS.Get("w.titanmissions.title.recreate_confirmation"),
				LS.Get("w.titanmissions.text.recreate_mission"),
				ReallyDiscard, costInTokens);
		}
	}

	public void ReallyDiscard()
	{
		// State is checked again because the mission may have left the fresh state while the
		// confirmation was open.
		if (mission.state == TitanMission.State.fresh)
		{
			NanoMainLoop master = NanoMainLoop.instance;
			int costInTokens = Config.MetaBalance.recreateMissionCost;
			if (master.pdata.UseTokens(costInTokens, AnalyticsHub.SINK_RECREATE_MISSION))
			{
				master.pdata.titanMissionsDiscarded++;
				DoDiscard();
			}
			else
			{
				master.popups.Show(PopupId.outOfTokens, true);
			}
		}
	}

	void DoDiscard()
	{
		// small animation, and in the end the new mission inits
		shiftingOut = true;
		startPos = transform.localPosition;
		// The row slides 1000 units right over 0.75 seconds; ShiftOutDone is invoked at 0.8
		// seconds so the tween has finished before the row is reset.
		iTween.MoveBy(gameObject, new Vector3(1000, 0, 0), 0.75f);
		Invoke("ShiftOutDone", 0.8f);
	}

	public void ShiftOutDone()
	{
		// Stopping the tween and restoring startPos puts the row back where it was before
		// InitWithMission redraws it with the recreated mission.
		mission.Recreate(NanoMainLoop.instance.pdata, true);
		iTween.Stop(gameObject);
		transform.localPosition = startPos;
		shiftingOut = false;
		InitWithMission(mission);
	}
}
