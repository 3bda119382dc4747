/*
 * Single-instance popup that shows an uppercased title above a plain description; Activate fills
 * both labels and shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericPopup : PanelWindow {
	public Text titleLabel;
	public Text descriptionLabel;

	public static GenericPopup instance;

	public override void Prepare() {
		instance = this;
		base.Prepare();
	}

	public void Activate(string title, string description) {
		titleLabel.text = LS.ToMyUpper(title);
		descriptionLabel.text = description;
		master.popups.Show(PopupId.genericPopup, true);
	}
}
