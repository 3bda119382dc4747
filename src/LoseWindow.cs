/*
 * Brief defeat screen that stops the map, plays the losing sound and, after closeAfterSeconds,
 * opens the loot results.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoseWindow : PanelWindow
{
	public float closeAfterSeconds;

	protected override void ExtraShow()
	{
		Time.timeScale = 1f;
		master.map.TurnOff();
		Invoke("CloseTime", closeAfterSeconds);
		master.nanoAudio.Play(master.nanoAudio.ui.losing, NanoAudio.ChannelType.Ui);
	}

	void CloseTime()
	{
		LootWindow.instance.Activate();
	}

	/// <summary>
	/// Back is ignored so the player cannot skip the automatic move to the results.
	/// </summary>
	public override void BackButtonClicked()
	{
		//no-op
	}
}
