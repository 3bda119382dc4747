/*
 * Result panel holding rank and reward fields; claiming simply hides the current popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarpClosedWindow : PanelWindow {

    public GameObject rankGainedContainer;
    public GameObject rankKeptContainer;
    public GameObject rankLostContainer;
    public Text mainResultText;
    public Text tokenRewardLabel;
    public Text metalRewardLabel;

    public SmallItemImage rewardImage;

    public void ClaimClicked() {
        master.popups.Hide();
    }

    public void RewardItemClicked() {
    }

    public static void Activate() {
    }
}
