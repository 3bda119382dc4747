/*
 * Popup offering a reconnect: Activate fills the labels through the static instance, and the
 * reconnect button leaves temporary offline mode and then closes the popup.
 */
using UnityEngine; 
using UnityEngine.UI;
	
public class ClickToReconnectPopup : PanelWindow 
{
	public Text titleLabel;
	public Text descriptionLabel;
	private static ClickToReconnectPopup instance;

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	public void ReconnectClicked()
	{
		master.meta.SetTemporalOfflineActive(false);
		CloseMeClick();
	}

	public static void Activate(string title, string description)
	{
		instance.titleLabel.text = title.ToMyUpper();
		instance.descriptionLabel.text = description;
		instance.master.popups.Show(PopupId.clickToReconnectPopup, true);
	}
}
