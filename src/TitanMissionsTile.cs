/*
 * Menu tile for titan missions. When unlocked on enable, it fills the mission list. Each new
 * server time value recounts collectable missions, adding one for an open loot chest, and shows
 * the count on the indicator. It also shows a countdown to the next mission finish. A click either
 * explains the lock, reopens an open chest's combat window, or shows the missions popup.
 */
using UnityEngine;
using dDebug = UnityEngine.Debug;
using UnityEngine.UI;

public class TitanMissionsTile : MenuTile {
    public GameObject missionsReadyIndicator;
    public Text missionsReadyLabel;
    public Text timerLabel;
    public GameObject timerContainer;
    int lastTs;
    int missionsReady;
    bool checkedIndicator;

    void OnEnable() {
        missionsReadyIndicator.SetActive(false);
        SetLocked(!master || master.pdata.MissionsLocked());
        lastTs = 0;
        missionsReady = 0;
        missionsReadyLabel.text = "!";
        if (!locked) {
            // Missions are filled only when unlocked.
            TitanMission.FillMissions(master.pdata);
        }
    }

    /// <summary>
    /// Runs whether or not the tile is locked.
    /// </summary>
    void Update() {
        int ts = master.meta.ServerTimeNow();
        // Skipped while server time is zero or below, or has not moved past lastTs.
        if (ts > 0 && ts > lastTs) {
            int readyNow = TitanMission.MissionsToCollect(ts);
            if (LootChest.HasOpen()) ++readyNow;
            // Example: going from 0 to 2 ready sets the label to "2" and shows the indicator. The
            // label is left alone while the count stays the same.
            if (readyNow != missionsReady && readyNow > 0) {
                missionsReadyLabel.text = readyNow.ToString();
                missionsReadyIndicator.SetActive(true);
            }
            // With nothing to collect, the indicator is shown only for fresh startable missions,
            // and the label goes back to "!" when the count has just dropped to zero.
            if (readyNow == 0) {
                missionsReadyIndicator.SetActive(TitanMission.startableFresh > 0);
                if (missionsReady != readyNow) {
                    missionsReadyLabel.text = "!";
                }
            }
            int nextFinish = TitanMission.NextMissionFinish();
            timerContainer.SetActive(nextFinish > 0);
            if (nextFinish > 0) {
                timerLabel.text = PUtils.CooldownToString(nextFinish - ts, false, false);
            }
            missionsReady = readyNow;
            lastTs = ts;
        }
    }
    
    public override void Clicked() {
        if (locked) {
            GenericPopup.instance.Activate(LS.Get("w.locked.generic.title"), LS.Get("w.locked.titanmissions.text"));
        } else {
            if (master.popups.IsActive(PopupId.mainMenu)) {
                // An open chest takes priority over the missions list.
                if (LootChest.HasOpen()) {
                    TitanMissionCombatWindow.instance.ActivateForOld();
                } else {
                    master.popups.Show(PopupId.titanMissions, false);
                }
            }
        }
    }
}
