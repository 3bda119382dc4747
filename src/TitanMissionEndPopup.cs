/*
 * Shows a reward box holding a random gear part for the mission's level. Taps move the box from
 * closed to opened to collected. Activate must set the mission before the popup shows, because
 * ExtraShow reads its level. Claiming adds the part, ends the mission, refreshes the mission rows
 * and pops the popup.
 */
using UnityEngine;

public class TitanMissionEndPopup: PanelWindow
{
    public Collection rewardBoxCollection;

	public static TitanMissionEndPopup instance;

	enum State
	{
		closed,
		opened,
		collected
	}
	/// <summary>
	/// Once the box is collected, further screen taps do nothing.
	/// </summary>
	State state;
	RewardBox box;

	TitanMission mission;
	int lootPartId;

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	protected override void ExtraShow()
	{
		state = State.closed;
		lootPartId = NanoPart.RandomGearPart(mission.level);
		box = rewardBoxCollection.Create<RewardBox>(1, true)[0];
		RectTransform rt = box.gameObject.GetComponent<RectTransform>();
		// The box is stretched to fill its parent exactly.
		if( rt != null )
		{
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.anchoredPosition = Vector2.zero;
			rt.sizeDelta = Vector2.zero;
		}
		box.Init(lootPartId);
	}

	public void ScreenClicked()
	{
		if( state == State.closed )
		{
			box.Open();
			state = State.opened;
		}
		else if( state == State.opened )
		{
			box.Collect();
			state = State.collected;
		}
	}

	public void ClaimRewardsAndClose()
	{
		// Adds the part whatever the box state is.
		NanoPart.AddPart(lootPartId, 1);
		mission.End(master.pdata);
		TitanMissionsWindow.instance.UpdateRows();
		master.pdata.shouldSerialize = true;
		master.popups.Pop(PopupId.none);
	}

	public void Activate(TitanMission mission)
	{
		this.mission = mission;
		NanoMainLoop.instance.popups.Show(PopupId.titanMissionEnd);
	}
}
