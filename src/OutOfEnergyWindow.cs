/*
 * Sells a full energy refill for tokens, with the price read from config each time the window is
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutOfEnergyWindow : PanelWindow
{
    public Button buyEnergyButton;
    public Text buyEnergyCostLabel;

    int cost;

    protected override void ExtraShow()
    {
        cost = Config.MetaBalance.buyFullEnergyTokenCost;
        buyEnergyCostLabel.text = cost.ToString();
        // The button is disabled when tokens fall short, but the click still checks the spend and
        // falls back to the out-of-tokens popup.
        buyEnergyButton.interactable = master.pdata.tokens >= cost;
    }

    public void BuyEnergyClicked()
    {
        
        if (master.pdata.UseTokens(cost, AnalyticsHub.SINK_MORE_DEPLOYS))
        {
            master.pdata.FillEnergyToMax();
            CloseMeClick();
        }
        else
        {
            master.popups.Show(PopupId.outOfTokens, true);
        }
        
    }
}
