/*
 * Main-menu tile for PvP that deactivates itself unless NanoMeta.defenseMultiplayer is set. While
 * unlocked and the pvp data is ready, it shows a badge: "!" for a season to claim or start,
 * otherwise the unseen count. When no such season event is pending and a pool exists, a countdown
 * is shown and rewritten at most once per server-time increase.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerTile : MenuTile
{
	public GameObject alertIndicator;
	public Text alertIndicatorText;
	public GameObject timerContainer;
	public Text timerLabel;

	int lastTs;
	int lastUnseen;
	/// <summary>
	/// Whether the badge text currently holds "!", so the text is only written when a major state
	/// begins.
	/// </summary>
	bool isMajor;

	void OnEnable()
	{
		if (! NanoMeta.defenseMultiplayer) {
			gameObject.SetActive (false);
		} else {

			SetLocked (master == null || !master.pvp.Unlocked ());

			alertIndicator.SetActive (false);
			timerContainer.SetActive (false);
			lastUnseen = 0;
			isMajor = false;
		}
	}

	void Update()
	{
		if (! locked) {
			bool major = master.pvp.SeasonToClaim () || master.pvp.SeasonToStart ();
			bool showBadge = ! master.pvp.NotReady () && (major || master.pvp.unseen > 0);
			alertIndicator.SetActive(showBadge);
			if (showBadge) {
				if (major) {
					if (! isMajor) {
						alertIndicatorText.text = "!";
						// Clearing lastUnseen forces the count to be rewritten once the major
						// state ends. For example, with unseen 3 before and after, the label goes
						// back from "!" to "3".
						lastUnseen = 0;
					}
				} else {
					if (master.pvp.unseen != lastUnseen) {
						lastUnseen = master.pvp.unseen;
						alertIndicatorText.text = lastUnseen.ToString();
					}
				}
				isMajor = major;
			}

			bool showTimer = !major && master.pvp.HasPool();
			timerContainer.SetActive(showTimer);
			// The server time is read every unlocked frame, but lastTs only advances when the
			// timer is shown and relabelled.
			int ts = master.meta.ServerTimeNow ();
			if (showTimer && ts > lastTs) {
				timerLabel.text = PUtils.CooldownToString (master.pvp.SecondsToPoolEnd ());
				lastTs = ts;
			}
		}
	}
		
	public override void Clicked()
	{
		if (! locked) {
			if (master.popups.IsActive(PopupId.mainMenu)) {
				if (master.meta.BadAlias ()) {
					master.popups.Show (PopupId.editAvatar, true);
				} else {
					master.popups.Show (PopupId.pvpArena, false);
				}
			}
		} else {
			GenericPopup.instance.Activate (LS.Get ("w.locked.generic.title"), LS.Get ("w.locked.multiplayer.text"));
		}
	}
}
