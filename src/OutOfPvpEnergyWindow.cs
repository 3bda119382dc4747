/*
 * Sells a full PvP energy refill for tokens, with its own config price and analytics sink.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutOfPvpEnergyWindow : PanelWindow
{
    public Button buyPvpEnergyButton;
    public Text buyPvpEnergyCostLabel;

    int cost;

    protected override void ExtraShow()
    {
        // The cost is cached so the click charges exactly the price that was shown.
        cost = Config.MetaBalance.buyFullPvpEnergyTokenCost;
        buyPvpEnergyCostLabel.text = cost.ToString();
        buyPvpEnergyButton.interactable = master.pdata.tokens >= cost;
    }

    public void BuyEnergyClicked()
    {
        
        if (master.pdata.UseTokens(cost, AnalyticsHub.SINK_MORE_PVP_ENERGY))
        {
            master.pdata.FillPvpEnergyToMax();
            CloseMeClick();
        }
        else
        {
            master.popups.Show(PopupId.outOfTokens, true);
        }
        
    }
}
