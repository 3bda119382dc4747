/*
 * Menu tile for the warp zone. It is locked when the warp zone is not available at all. While a
 * warp is open, every frame shows the in-progress container and the shard count. Otherwise each
 * new server time value shows the countdown to the next warp, or the "now" text and the ready
 * indicator once it reaches zero. A click either explains the lock or, from the main menu,
 * prepares the return target and shows the warp entry popup.
 */
using UnityEngine;
using dDebug = UnityEngine.Debug;
using UnityEngine.UI;

public class WarpTile : MenuTile {
    public GameObject newWarpReadyIndicator;
    public Text timeToNextWarp;
    public GameObject timerContent;
    public GameObject warpInProgressContainer;
    public Text warpShardsCount;
    /// <summary>
    /// Holds the last server time handled by the countdown branch, so that branch refreshes once
    /// per new value.
    /// </summary>
    int lastTs;
    
    void OnEnable() {
        newWarpReadyIndicator.SetActive(false);
        timerContent.SetActive(false);
        warpInProgressContainer.SetActive(false);
        SetLocked(!master || !master.pdata.WarpZoneAvailableAtAll());
    }
	
	void Update() {
        // This branch is not limited by lastTs, so it refreshes the shard count every frame.
        if (!locked && master.pdata.WarpOpen()) {
            newWarpReadyIndicator.SetActive(false);
            timerContent.SetActive(false);
            warpInProgressContainer.SetActive(true);
            warpShardsCount.text = master.pdata.warpShardsGained.ToString();
        } else if (!locked) {
            int ts = master.meta.ServerTimeNow();
            if (ts > lastTs) {
                int secondsToWarpOpen = master.pdata.SecondsToWarpOpen(ts);
                // Zero seconds left counts as ready, which shows the indicator and the "now" text.
                newWarpReadyIndicator.SetActive(secondsToWarpOpen == 0);
                timerContent.SetActive(true);
                warpInProgressContainer.SetActive(false);
                timeToNextWarp.text = (secondsToWarpOpen > 0) ?
                    PUtils.CooldownToString(secondsToWarpOpen, false, false) :
                    LS.Get("wt.warpzone.text.now");
                lastTs = ts;
            }
        }
    }
    
    public override void Clicked() {
        if (locked) {
            GenericPopup.instance.Activate(LS.Get("w.locked.generic.title"), LS.Get("w.locked.warpzone.text"));
        } else {
            if (master.popups.IsActive(PopupId.mainMenu)) {
                PlanningWindow.PrepareForReturn(PopupId.warpEntry);
                master.popups.Show(PopupId.warpEntry, false);
            }
        }
    }
}
