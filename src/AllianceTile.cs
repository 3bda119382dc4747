/*
 * Main-menu tile for alliances. It locks itself when there is no main loop or alliances are not
 * unlocked, and polls the alliance alert every frame while unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllianceTile : MenuTile
{
	public GameObject alertIndicator;

	void OnEnable()
	{
		SetLocked (master == null || ! master.alliances.Unlocked ());

		alertIndicator.SetActive (false);
	}

	void Update()
	{
		if (! locked) {
			alertIndicator.SetActive (master.alliances.ShouldAlert ());
		}
	}
		
	public override void Clicked()
	{
		if (! locked) {
			if (master.popups.IsActive(PopupId.mainMenu)) {
				// A bad alias sends the player to the avatar editor before the alliance window can
				// open. Nothing opens unless the main menu popup is active.
				if (master.meta.BadAlias ()) {
					master.popups.Show (PopupId.editAvatar, true);
				} else {
					AllianceWindow.instance.Activate( AllianceWindow.Tab.home);
				}
			}
		} else {
			GenericPopup.instance.Activate (LS.Get ("w.locked.generic.title"), LS.Get ("w.locked.alliance.text"));
		}
	}
}
