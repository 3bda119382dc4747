/*
 * Shows a server-supplied message before play, with a continue button unless an update is forced.
 * Continuing closes the popup and either starts the pending attack or goes on to daily rewards.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MotdPopup : PanelWindow
{
	//////
	//////// Properties
	//////

	public GameObject continueButton;
	public Text titleLabel;
	public Text contentLabel;
	public Text continueButtonLabel;

	//////
	//////// Init
	//////

	protected override void ExtraShow()
	{
		bool haveContinue = !master.meta.forcedUpdate;

		String message = String.Empty;
		// Three entries are needed (title, content, button label); with fewer, a fixed text is
		// shown and continuing is disabled.
		if(master.meta.forcedMessage.Length > 2)
		{
			titleLabel.text = master.meta.forcedMessage[0].Str;
			contentLabel.text = master.meta.forcedMessage[1].Str;
			message = master.meta.forcedMessage[2].Str;
		}
		else
		{
			titleLabel.text = "Not available";
			contentLabel.text = "The game is not currently available";
			haveContinue = false;
		}

		if(haveContinue) continueButtonLabel.text = message;
		continueButton.SetActive(haveContinue);
	}

	public void ContinueClicked()
	{
		// Clicks are ignored while an update is forced.
		if(master.meta.forcedUpdate) return;

		if(master.map.AboutToStart())
		{
			master.popups.Pop(PopupId.motd);
			master.map.StartAttack();
		}
		else
		{
			master.popups.Pop(PopupId.motd);
			master.HandleDailyRewards();
		}
	}
}
