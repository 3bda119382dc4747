/*
 * Main-menu tile for the inventory that picks a hero to preview and hands it to HeroInventory.
 * OnEnable registers the static instance and clears the filled flag. The next Update sets the
 * new-upgrades indicator and shows the preview, then stays idle until OnEnable or CallRefresh
 * clears the flag again.
 */
using UnityEngine;

public class InventoryTile : MenuTile
{
	public GameObject newUpgradesIndicator;
	public static InventoryTile instance;

	/// <summary>
	/// Stays false until Update has filled the tile once; clearing it causes exactly one more fill.
	/// </summary>
	bool filled;

	public NanoBotModel selected { get; private set; }

	void OnEnable()
	{
		filled = false;
		instance = this;
		SetLocked (! master || master.pdata.InTutorial ());
	}

	void Update()
	{
		if (master == null) {
			return;
		}

		if (!filled) {
			newUpgradesIndicator.SetActive (master.pdata.InventoryHiliteNeeded ());

			if (! locked) {
				// A random unlocked elite is the default preview when nothing better is selected.
				selected = NanoBotModel.GetRandomUnlockedElite(false);
			
				// The hero selected in an existing Inventory replaces the random elite, but only
				// if its level is above zero.
				if (Inventory.instance != null && Inventory.instance.selected != null) {
					NanoBotModel candidate = Inventory.instance.selected;
						if (candidate.level > 0) {
							selected = candidate;
						}
				}

				HeroInventory.instance.ShowHero (selected, true);
			}
			filled = true;
		}
	}

	public static void CallRefresh()
	{
		if (instance != null) {
			instance.filled = false;
		}
	}

	public override void Clicked()
	{
		if (! locked) {
			if (master.popups.IsActive(PopupId.mainMenu)) {
				Inventory.instance.Activate (PopupId.mainMenu, false, null);
			}
		} else {
			GenericPopup.instance.Activate (LS.Get ("w.locked.generic.title"), LS.Get ("w.locked.inventory.text"));
		}
	}
}
