/*
 * Offers to cover a cash shortfall with tokens: Activate records the shortfall, token price,
 * analytics sink and a callback, and a successful purchase awards the cash and runs the callback
 * so the blocked action can retry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OutOfCashPopup : PanelWindow
{
    public static OutOfCashPopup instance;
    public Text tokenCostLabel;

    private int cost;
    private int missingCash;
    private string sink;
    private Action cb;

    public override void Prepare()
    {
        instance = this;
        base.Prepare();
    }

    public void Activate(int missingCash, int tokenCost, string sink, Action cb)
    {
        tokenCostLabel.text = tokenCost.ToString();
        cost = tokenCost;
        this.missingCash = missingCash;
        this.sink = sink;
        this.cb = cb;

        master.popups.Show(PopupId.outOfCash, true);
    }

    public void UseTokensClicked()
    {
        if(master.pdata.UseTokens(cost, sink))
        {
            master.pdata.AwardCash(missingCash, AnalyticsHub.GAIN_CONVERT_FROM_TOKENS);
            // The flag is raised only while the callback runs, then cleared.
            master.pdata.usedTokensForCash = true;
            master.popups.Pop(PopupId.none);
            cb();
            master.pdata.usedTokensForCash = false;
        }
        else
        {
            master.popups.Show(PopupId.outOfTokens, true);
        }
    }
}
