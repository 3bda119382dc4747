/*
 * Menu tile for the star map. On enable it shows the selected world's planet and upper-cased name.
 * It highlights during the tutorial or when that world is the next to unlock.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarmapTile : MenuTile {
    public Text worldTitle;
	public PlanetGraphics planetGraphics;
	
	void OnEnable() {
        if (!master || !MapSelection.instance) {
            // Leaves the tile's content unchanged when either dependency is missing.
            return;
        }
        NanoWorld selectedWorld = MapSelection.instance.UpdateSelectedWorld();
        planetGraphics.Init(selectedWorld.no);
        worldTitle.text = LS.ToMyUpper(selectedWorld.Name());
        hiliteContent.SetActive(master.pdata.InTutorial() || selectedWorld == master.pdata.WorldToUnlock());
	}
    
    public override void Clicked() {
        if (master.popups.IsActive(PopupId.mainMenu)) {
            PlanningWindow.PrepareForReturn(PopupId.mapSelection);
            master.popups.Show(PopupId.mapSelection, false);
        }
    }
}
