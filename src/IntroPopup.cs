/*
 * Intro screen that, when shown, labels the play button CONTINUE and reveals reset if a save
 * existed, and displays the full version string.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntroPopup : PanelWindow {
	public Text playButtonLabel;
	public GameObject resetButton;
	public Text versionLabel;

	protected override void ExtraShow() {
		if (master.meta.hadSaveGame) {
			playButtonLabel.text = "CONTINUE";
			resetButton.SetActive(true);
		}
		else {
			playButtonLabel.text = "PLAY";
			resetButton.SetActive(false);
		}
		versionLabel.text = NanoMeta.instance.fullVersionString;
	}

}
