using UnityEngine; 
using UnityEngine.UI;
using System;
	
public class ConfirmGenericPopup : PanelWindow
{
	public Text titleLabel;
	public Text descriptionLabel;
	public GameObject tokenCostContainer;
	public Text tokenCostLabel;
	private Action cb;

	public static ConfirmGenericPopup instance;

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	public void ConfirmClicked()
	{
		// Closes before calling back so the callback can open another popup.
		CloseMeClick();
		if (cb != null)
		{
			// Cleared before use so a second confirm does nothing, and a callback that opens
			// another confirmation keeps that one's callback.
			Action confirmed = cb;
			cb = null;
			confirmed();
		}
	}

	public void CancelClicked()
	{
		CloseMeClick();
	}

	public void Activate(string title, string description, Action confirmCallback, int tokens=0)
	{
		titleLabel.text = title.ToMyUpper();
		descriptionLabel.text = description;
		cb = confirmCallback;
		// The meta header and cost row only show when a token cost is given.
		showMetaHeader = tokens > 0;
		tokenCostContainer.SetActive(tokens > 0);
		if (tokens > 0) tokenCostLabel.text = tokens.ToString();
		master.popups.Show(PopupId.genericConfirmPopup, true);
	}
}
