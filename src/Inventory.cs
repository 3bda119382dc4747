/*
 * Single-instance hangar inventory with one icon per bot model from FIRST_BASIC onward and a
 * details panel for the selected bot. Showing builds the icons once, refreshes selection and
 * scroll, and loops the hangar ambience until deactivation. After a shop trip started from
 * EquipPopup, it reopens that popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class Inventory : PanelWindow {
	public InventoryItemDetails details;

	public Animator selectedBgAnim;

	public Collection iconsCollection;
	public ScrollRect iconScrollRect;

	public static Inventory instance;

	public override void Prepare() {
		instance = this;
		base.Prepare();
	}

	public InventoryIcon[] icons { get; private set; }

	public NanoBotModel selected { get; private set; }

	protected override void ExtraShow() {
		// Icons are built only on first show; with no bot passed to Activate, the selection falls
		// back to InventoryTile's selected bot.
		if (icons == null) {
			var models = NanoBotModel.models;
			var start = NanoBotModel.FIRST_BASIC;
			icons = iconsCollection.Create<InventoryIcon>(models.Length - start);
			if (selected == null) selected = InventoryTile.instance.selected;
			for (var i = 0; i < icons.Length; i++) {
				icons[i].InitForInventory(models[i + start]);
				var show = icons[i].item == selected;
				icons[i].SetSelected(show);
			}
		}
		Refresh(true);

		master.nanoAudio.Play(master.nanoAudio.fxStream.hangarAmbience, NanoAudio.ChannelType.FxStream, true);

		// Set through PrepareForReturn before a shop visit: time scale goes back to 1 and
		// ResumeEquip runs 0.1 s later, reopening EquipPopup for the selected bot and clearing the
		// flag.
		if (resumeEquip) {
			Time.timeScale = 1;
			Invoke("ResumeEquip", .1f);
		}
	}

	void ResumeEquip() {
		EquipPopup.ResumePrevious(selected);
		resumeEquip = false;
	}

	protected override void Deactivated() {
		master.nanoAudio.Stop(master.nanoAudio.fxStream.hangarAmbience, NanoAudio.ChannelType.FxStream);
	}

	public void Refresh(bool repositionScroller = false) {
		var selectedIndex = RefreshIcons();
		if (this.selected != null) {
			details.Init(this.selected);
			if (repositionScroller) {
				// Treats five icons as fitting in view and keeps the selection two slots from the
				// left; e.g. 12 icons with selection 6 gives (6 - 2) / 7 ≈ 0.57.
				var count = icons.Length - 5;
				iconScrollRect.horizontalNormalizedPosition = Mathf.Clamp(selectedIndex - 2, 0, count) / (float)count;
			}
		}
	}

	/// <summary>
	/// Returns the selected icon's index, or 0 when no icon matches.
	/// </summary>
	public int RefreshIcons() {
		var selectedIndex = 0;
		for (var i = 0; i < icons.Length; i++) {
			icons[i].UpdateIcon();
			var show = icons[i].item == this.selected;
			icons[i].SetSelected(show);
			if (show) selectedIndex = i;
		}
		return selectedIndex;
	}

	public int FindIndexOfItem(NanoBotModel item) {
		for (var i = 0; i < icons.Length; i++) {
			if (icons[i].item == item) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// The selection and details change only when some icon holds the item; otherwise every icon is
	/// just deselected.
	/// </summary>
	public void SelectItem(NanoBotModel item) {
		for (var i = 0; i < icons.Length; i++) {
			icons[i].SetSelected(icons[i].item == item);
			if (icons[i].item == item) {
				selected = item;
				details.Init(item);
			}
		}
	}

	public void AnimateTopSelectedBg(bool animate) {
		selectedBgAnim.gameObject.SetActive(animate);
	}

	bool resumeEquip = false;
	/// <summary>
	/// resumeEquip survives only when keepResumeEquip is true, and a null model keeps the current
	/// selection.
	/// </summary>
	public void Activate(PopupId returnPage, bool keepResumeEquip, NanoBotModel model = null) {
		if (!keepResumeEquip) resumeEquip = false;
		this.returnPopupId = returnPage;
		if (model != null) this.selected = model;
		master.popups.Show(PopupId.inventory, false);
	}

	public void PrepareForReturn(bool resumeEquip) {
		this.resumeEquip = resumeEquip;
		returnPopupId = PopupId.mainMenu;
	}

	public override void BackButtonClicked() {
		// Returning to planning first switches the map back into planning mode.
		if (returnPopupId == PopupId.gamePlanning) {
			master.map.SetForPlanning();
		}
		base.BackButtonClicked();
	}
}
