/*
 * Single-instance error popup: Activate passes the title through ToMyUpper, sets the description
 * and shows the popup.
 */
using UnityEngine; 
using UnityEngine.UI;
	
public class CannotBeDoneGenericPopup : PanelWindow
{
	public Text titleLabel;
	public Text descriptionLabel;
	public static CannotBeDoneGenericPopup instance;

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	public void Activate(string title, string description)
	{
		titleLabel.text = title.ToMyUpper();
		descriptionLabel.text = description;
		master.popups.Show(PopupId.cannotBeDoneGenericPopup, true);
	}
}
