/*
 * Keeps one PanelWindow per PopupId, taken from this object's direct children at Init, and tracks
 * the active one plus a stack of earlier ones for back navigation. Show activates one window,
 * hiding the others and clearing the stack unless keepLast is set. Pop closes the active window
 * and reveals the top of the stack, or hides everything when the stack is empty. After each
 * change, the meta HUD is rebuilt from the active window's header, back-button and star flags.
 * Init must run before Show or Pop.
 */
using UnityEngine;
using System.Collections.Generic;


public class PopupManager : MonoBehaviour
{

	public Canvas metaHudCanvas;
	public Canvas fpsCounterCanvas;

	/// <summary>
	/// Show's loop starts at index 1, so it never touches a window stored in slot 0.
	/// </summary>
	PanelWindow[] windows;

	public PanelWindow activePopup { get; private set; }
	/// <summary>
	/// Back stack, oldest first; Pop takes from its end.
	/// </summary>
	public List<PanelWindow> previous { get; private set; }

	NanoMainLoop master;



	void Start()
	{
		master = NanoMainLoop.instance;
	}

	public void Init()
	{
		// Indexed by the integer PopupId value; an id of lastNotInUse or above would fall outside this
		// array.
		windows = new PanelWindow[(int)PopupId.lastNotInUse];
		previous = new List<PanelWindow>();

		foreach(Transform ch in transform) 
		{
			CatchPanelWindow(ch);
		}

		activePopup = null;
	}

	void CatchPanelWindow(Transform t)
	{
		PanelWindow pw = t.GetComponent<PanelWindow>();

		if(pw != null) {
			int id = (int)pw.id;
			// A duplicate is only logged; the later child still replaces the earlier one.
			if(windows[id] != null)
				Debug.LogError("Duplicate popup with id " + pw.id);

			windows[id] = pw;

			// Windows with id none are stored but never prepared, so they keep their active state
			// and get no main-loop reference.
			if(pw.id != PopupId.none)
				pw.Prepare();
		}
	}

	/// <summary>
	/// With keepLast, the current window is pushed and other windows stay as they are. For example,
	/// with settings active, Show(shop, true) pushes settings and opens shop over it. Re-showing
	/// the active id does not push it again.
	/// </summary>
	public void Show(PopupId id, bool keepLast = false)
	{
		PanelWindow orig = activePopup;

		if(orig == null || !keepLast) {
			previous.Clear();
		} else if(orig.id != id) {			// eg click on "settings" while already seeing settings - we don't want "back" arrow suggest to go back to settings
			previous.Add(orig);
		}
		activePopup = null;

		if(NanoMeta.debugLogging) Debug.Log("...Show popup " + id + ", with previous " + (orig != null ? orig.id.ToString() : "<none>"));
		for(int i=1; i < (int)PopupId.lastNotInUse; i++) 
		{
			if(i == (int)id) {
				activePopup = windows[i];
				windows[i].SetShown(true);

			} else if(!keepLast && windows[i] != null) {
				// SetShown ignores windows that are already hidden, so this only closes open ones.
				windows[i].SetShown(false);
			}
		}
		UpdatePlayerDataHud(false);
		master.infoOverlay.DismissClicked();
	}

	public void OnLangChanged()
	{
		if(HasActive())
			UpdatePlayerDataHud(false);
	}

	public void RefreshHud(bool forcedData)
	{
		UpdatePlayerDataHud(forcedData);
	}

	public string BackButtonTitleById(PopupId id)
	{
		if(id == PopupId.gamePlanning)
			return LS.Get("ui.button.back_to_planning");
		if(id == PopupId.mapSelection)
			return LS.Get("ui.button.back_to_starmap");
		if(id == PopupId.warpEntry)
			return LS.Get("ui.button.back_to_warp");
		if(id == PopupId.pvpArena)
			return LS.Get("ui.button.back_to_multiplayer");
		if(id == PopupId.inventory)
			return LS.Get("ui.button.back_to_inventory");
		if(id == PopupId.mainMenu)
			return LS.Get("ui.button.back_to_main_menu");
		if(id == PopupId.shop)
			return LS.Get("ui.button.back_to_shop");
		if(id == PopupId.titanMissions)
			return LS.Get("ui.button.titan_missions");
		
		return LS.Get("ui.button.back");
	}

	void UpdatePlayerDataHud(bool forcedData = false)
	{
		PanelWindow p = activePopup;

		if (p == null)
		{
			master.metaHud.SetShown(false, string.Empty, false);
		}
		else
		{
			bool show = p.showMetaHeader;

			// Settings shows the header only in debug mode or when forcedData is passed,
			// overriding the window's own flag.
			if(p.id == PopupId.settings) {
				// allow to see debugMode on
				show = master.meta.debugMode || forcedData;
			}

			master.metaHud.SetShown(show, p.showBackButton ? p.BackButtonTitle() : string.Empty, p.showTotalStars);
		}

		metaHudCanvas.enabled = false;
		metaHudCanvas.enabled = true;

		if (fpsCounterCanvas != null) {
			fpsCounterCanvas.enabled = false;
			fpsCounterCanvas.enabled = true;
		}
	}


	public void Hide()
	{
		// Without keepLast, Show clears the stack and hides every window other than the one for
		// the given id.
		Show(PopupId.none);
		master.map.ResumeSpeed();
	}

	/// <summary>
	/// With an id given, it pops only when that id is active, so a stale close request is ignored.
	/// The window taken from the stack is not re-shown, because Show with keepLast left it visible
	/// underneath.
	/// </summary>
	public void Pop(PopupId id = PopupId.none)
	{
		if(id != PopupId.none && this.ActiveId() != id)
			return;

		if(NanoMeta.debugLogging) Debug.Log("Pop(), previous count " + previous.Count);

		if(previous.Count > 0) {
			activePopup.SetShown(false);
			activePopup = PUtils.Last(previous);
			if(NanoMeta.debugLogging) Debug.Log("Popped previous " + activePopup);

			previous.RemoveAt(previous.Count-1);
			UpdatePlayerDataHud(false);
		} else {
			Hide();
		}
	}


	public bool HasActive()
	{
		return activePopup != null;
	}
	public PopupId ActiveId()
	{
		return activePopup == null ? PopupId.none : activePopup.id;
	}

	public bool IsActive(PopupId pid)
	{
		if(activePopup == null)
			return false;
		return activePopup.id == pid;
	}

	/// <summary>
	/// Checks only the back stack, not the active window.
	/// </summary>
	public bool ActiveOnStack(PopupId pid)
	{
		for(int i=0; i < previous.Count; i++) {
			if(previous[i].id == pid)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Returns false when nothing is active or the active id is one of those listed; every other id
	/// returns true.
	/// </summary>
	public bool CanQuickJumpWindow()
	{
		PopupId popupId = this.ActiveId();

		switch (popupId)
		{
			case PopupId.none:
			case PopupId.paused:
			case PopupId.won:
			case PopupId.lost:
			case PopupId.lastChance:
			case PopupId.motd:
			case PopupId.connecting:
			case PopupId.loading:
			case PopupId.mainMenu:
			case PopupId.clickToReconnectPopup:
			case PopupId.configureDefense:

				return false;
		}

		return true;
	}
}
