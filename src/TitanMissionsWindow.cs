/*
 * Shows the titan mission list, one row per slot up to TitanMission.MAX_MISSIONS, and remembers
 * TitanMission.startableFresh at each refresh so ShouldAlert can report when more missions became
 * startable since then.
 */
using UnityEngine;

public class TitanMissionsWindow : PanelWindow {

    public Collection titanMissionRowCollection;

    public static TitanMissionsWindow instance;

    /// <summary>
    /// startableFresh as seen at the last row refresh; ShouldAlert compares the current value
    /// against it.
    /// </summary>
    private int lastTimeFresh;
    private bool progressReported = false;

    public override void Prepare() {
        instance = this;
        base.Prepare();
    }

    protected override void ExtraShow() {
        if (master.pdata.titanMissionsFinished == 0 && !progressReported) {
            AnalyticsHub.TrackUnlockEvent(AnalyticsHub.UNLOCK_TYPE_PROGRESS, "titan_mission_screen", 0);
            progressReported = true;
        }

        UpdateRows();
    }


    public bool ShouldAlert() {
        // Recomputes startableFresh from current cash first, so the alert reflects the player's
        // cash at call time.
        TitanMission.UpdateCouldStartNewMission(master.pdata.cash);
        return TitanMission.startableFresh > lastTimeFresh;
    }


    public void UpdateARow(TitanMissionRow row) {
        TitanMission.FillMissions(master.pdata);
        row.InitWithMission(row.mission);
        lastTimeFresh = TitanMission.startableFresh;
    }


    public void UpdateRows() {
        TitanMission.FillMissions(master.pdata);
        titanMissionRowCollection.Clear();
        int unlockedBots = NanoBotModel.UnlockedElites();

        for (int i = 0; i < TitanMission.MAX_MISSIONS; i++) {
            TitanMissionRow row = titanMissionRowCollection.GetNewObject<TitanMissionRow>();

            // Rows beyond the unlocked elite count are locked: with 2 unlocked elites, rows 0 and
            // 1 get missions and every later row is locked.
            if (i < unlockedBots) {
                row.InitWithMission(TitanMission.missions[i]);
            } else {
                row.InitAsLocked(i, unlockedBots);
            }
        }
   
        lastTimeFresh = TitanMission.startableFresh;
    }
}
