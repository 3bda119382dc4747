/*
 * Main-menu tile that opens the part inventory while the main menu popup is active; it never calls
 * SetLocked.
 */
using UnityEngine;

public class PartInventoryTile : MenuTile
{
	public override void Clicked()
	{
		if (master.popups.IsActive(PopupId.mainMenu)) {
			master.popups.Show (PopupId.partInventory, false);
		}
	}
}
