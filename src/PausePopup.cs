/*
 * Pause menu during an attack: showing it pauses the map and picks which debug, tutorial-skip and
 * abort controls are visible, InitItems writes a title for the current kind of map, and the
 * buttons resume, abort or run debug shortcuts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PausePopup : PanelWindow {
	public GameObject inDebugModeIndicator;
	public GameObject debugOptionsContainer;
	public GameObject skipTutorialContainer;
	public GameObject abortButtonContainer;

	public Text mapNameLabel;

	bool closed;

	public static PausePopup instance;

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	protected override void ExtraShow() {
		bool showDebugTools = master.meta.DeveloperOptions();
		// Developer options alone show the tools except in warp or multiplayer; once debugMode is
		// set they show everywhere.
		if(!master.meta.debugMode) {
			if(master.map.inWarp || master.map.InMultiplayer()) {
				showDebugTools = false;
            }
        }

	    debugOptionsContainer.SetActive(showDebugTools);
		skipTutorialContainer.SetActive(master.pdata.InTutorial());
		// Abort appears only when the last opened map number is above 1.
		abortButtonContainer.SetActive(master.pdata.lastOpenMapNo > 1);

		inDebugModeIndicator.SetActive(master.meta.debugMode);

        // Reset on every show so AbortClicked ends the attack at most once per pause.
        closed = false;

        master.map.SetPaused(true);
    }

	public void InitItems()
	{
		NanoLevelMap map = master.map.activeMap;

		// The checks run in this order, so a multiplayer map never gets a special, training, warp
		// or numbered title.
		if(map.IsMultiplayer())
		{
			if(master.map.TestingOwnDefense())
			{
				mapNameLabel.text = LS.Get("w.pause.text.own_defense");
			} else
			{
				mapNameLabel.text = master.map.activeDefense.defender.alias;
			}
		} else if(map.IsSpecial()) {
			mapNameLabel.text = LS.Format("w.pause.mapname", string.Empty, master.map.activeMap.Name());
		} else if(map.IsTraining()) {
			// A map at index 0 in a world of 5 maps reads as 1 of 5.
			mapNameLabel.text = LS.Format("w.pause.mapname_training", map.indexInWorld+1, map.world.maps.Count);
		} else if(master.map.inWarp) {
			// In warp the number is the count of warp maps won this run plus one.
			mapNameLabel.text = LS.Format("w.pause.mapname", master.pdata.warpMapsWonThisTime+1, master.map.activeMap.Name());
		}  else {
			mapNameLabel.text = LS.Format("w.pause.mapname", master.map.activeMap.no, master.map.activeMap.Name());
		}
	}

	public void ResumeClicked()
	{
		if (NanoMeta.debugLogging)
			Debug.Log("..resume..");
		CloseMeClick();
	}

	public void AbortClicked()
	{
		master.popups.Hide();
		if(!closed)
		{
			master.map.EndAttack(false, true);
			closed = true;
		}
		
	}

	public void DebugWinLevelClicked()
	{
		// Each debug action sets debugMode, which lights the indicator and keeps the debug tools
		// visible on later pauses.
		master.meta.debugMode = true;
		master.popups.Hide();
		master.map.EndAttack(true, true);
		inDebugModeIndicator.SetActive(true);
	}

	public void DebugHeroBoostClicked()
	{
		master.meta.debugMode = true;
		inDebugModeIndicator.SetActive(true);
	}

	public void DebugCaptureBonusClicked()
	{
		master.meta.debugMode = true;
		master.map.DebugCaptureNextBonusBuilding();
		inDebugModeIndicator.SetActive(true);
	}

	public void DebugSkipTutorialClicked()
	{
		master.popups.Hide();
		master.pdata.SkipTutorial();
		master.map.DebugAbortAttack();
	}

}
