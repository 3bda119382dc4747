/*
 * Shows a placeholder when the player has no alliance; otherwise it shows the event list and
 * rebuilds it with one row per event of the player's alliance, in list order.
 */
using UnityEngine;

/// <summary>
/// Shows alliance activity in the
/// <see cref="AllianceWindow"/>.
/// </summary>
public class AllianceActivityTab : MonoBehaviour {
	public Collection eventRowsCollection;

	public GameObject noAllianceContent;

	public void Refresh() {
		noAllianceContent.SetActive(Alliance.my == null);
		eventRowsCollection.gameObject.SetActive(Alliance.my != null);

		if(Alliance.my != null) {
			PopulateLog();
		}
	}

	/// <summary>
	/// Reads Alliance.my without a null check, so it relies on the caller having one, as Refresh
	/// guarantees.
	/// </summary>
	public void PopulateLog() {
		Alliance al = Alliance.my;

		eventRowsCollection.Clear(false);

		for(int i=0; i<al.events.Count; i++) {
			AllianceEventRow row = eventRowsCollection.GetNewObject<AllianceEventRow>();

			row.Init(al, al.events[i]);
		}
	}
}
