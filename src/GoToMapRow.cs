using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Go To Map Row component for VfG. A go to map is one of those little row each representing a map used for the animated map switching in VfG
/// </summary>
public class GoToMapRow : MonoBehaviour
{
	#region Temp Variables
	public GameObject lockedContent;
	public GameObject availableContent;
	public Text planetNameLabel;
	public Text mapNameLabel;
	public NanoButton goToButton; 
	public SmallItemImage planetImage;

	private NanoLevelMap lmap;
	private NanoMainLoop master;
    #endregion

    public void Init(NanoLevelMap lmap, bool locked, bool highlighted)
    {
		this.lmap = lmap;
		this.master = NanoMainLoop.instance;
		this.lockedContent.SetActive(locked);
		this.availableContent.SetActive(!locked);
		// Locked maps show no names, but the planet image is still set.
		this.mapNameLabel.text = (locked) ? string.Empty : LS.ToMyUpper(lmap.Name());
		this.planetNameLabel.text = (locked) ? string.Empty : LS.ToMyUpper(lmap.world.Name());
		this.goToButton.SetHighlighted(highlighted);
		this.planetImage.InitAsWorld(lmap.world);
	}

    #region Button Function

	public void GoToMapClicked()
    {
		// The map is set as active before the inventory and planning screens prepare for return,
		// and the level is loaded last.
		this.master.map.SetActiveMap(lmap, null, false);
		Inventory.instance.PrepareForReturn(true);
		PlanningWindow.PrepareForReturn(PopupId.inventory);
		this.master.map.LoadLevel(GameMap.MapLoadType.normal);
	}
    #endregion
}
