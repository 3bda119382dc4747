/*
 * Last-chance panel offering forfeit or a token-paid panic nuke; in the tutorial the nuke and the
 * meta header are hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class LastChanceWindow : PanelWindow
{
	public NanoButton nukeButton;
	public GameObject nukeExtraContent;
	public Text panicCostLabel;

	int cost;

	protected override void ExtraShow()
	{
		var inTutorial = master.pdata.InTutorial();
		nukeButton.gameObject.SetActive(!inTutorial);
		nukeExtraContent.SetActive(!inTutorial);
		if (!inTutorial)
		{
			// This is the amount that PanicClicked later charges.
			cost = 0;
			panicCostLabel.text = cost.ToString();
		}

		showMetaHeader = !inTutorial;
	}

	public void ForfeitClicked()
	{
		master.popups.Hide();
		master.map.EndAttack(false, false);
	}

	public void PanicClicked()
	{
		
		// Tokens are taken first; the nuke runs only if the charge succeeds.
		if (master.pdata.UseTokens(cost, AnalyticsHub.SINK_NUKE))
		{
			master.popups.Hide();
			master.map.PanicNuke();
		}else
			master.popups.Show(PopupId.outOfTokens);
	}
}
