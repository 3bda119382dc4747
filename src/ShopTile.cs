/*
 * Menu tile for the shop. It is locked without a master or during the tutorial. While unlocked, it
 * polls server time and refreshes the new-goods indicator and the countdown to the next
 * merchandise batch. A click either explains the lock or opens the shop window.
 */
using UnityEngine;
using dDebug = UnityEngine.Debug;
using UnityEngine.UI;

public class ShopTile : MenuTile {
    public GameObject newChoicesIndicator;
    public Text timerLabel;
    /// <summary>
    /// Not reset in OnEnable, so the first refresh after re-enabling waits for a server time above
    /// the last one seen.
    /// </summary>
    int lastTs;
    
    void OnEnable() {
        SetLocked(!master || master.pdata.InTutorial());
        timerLabel.text = string.Empty;
        newChoicesIndicator.SetActive(false);
    }
    
    void Update() {
        if (locked) {
            return;
        }
        int ts = master.meta.ServerTimeNow();
        // The work runs at most once per new server time value, not every frame.
        if (ts > lastTs) {
            lastTs = ts;
            bool bought;
            int secondsToGo = master.pdata.SecondsToNextMerchandiseBatch(ts, out bought);
            newChoicesIndicator.SetActive(master.pdata.freshMerchandise || master.pdata.TicketsToGet(ts, true));
            if (secondsToGo > 0) {
                timerLabel.text = PUtils.CooldownToString(secondsToGo, false, false);
            } else {
                timerLabel.text = string.Empty;
            }
        }
    }
    
    public override void Clicked() {
        if (locked) {
            GenericPopup.instance.Activate(LS.Get("w.locked.generic.title"), LS.Get("w.locked.shop.text"));
        } else {
            // Opens only while the main menu popup is active.
            if (master.popups.IsActive(PopupId.mainMenu)) {
                ShopWindow.Activate(PopupId.mainMenu);
            }
        }
    }
}
