/*
 * Shows one hack package from a sale and buys it. Init picks the package by index, labels what the
 * buyer and the alliance each get, and shows either the token price or the cash price.
 * PurchaseClicked pays with tokens when there is a token price and with cash otherwise. On
 * success, HacksBought reports the purchase to analytics and to the alliance manager and refreshes
 * the popup's count.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hack Package Button component for VfG.
/// </summary>
public class HackPackageButton : MonoBehaviour
{
    #region Temp Variables
    public Text packageName;
    public Text youGainAmountLabel;
    public Text theyGetAmountLabel;
    public GameObject theyGainContainer;
    public GameObject tokenCostIndicator;
    public GameObject cashCostIndicator;
    public Text cost;

    private HackForSale sale;
    private HackForSale.Package package;
    private NanoMainLoop master;
    #endregion

    public void Init(HackForSale sale, int index)
    {
        this.master = NanoMainLoop.instance;
        this.sale = sale;
        this.package = sale.packages[index];
        youGainAmountLabel.text = LS.ToMyUpper(LS.Format("w.pick.text.X_hacks", package.forMe));

        // The title depends on the split. An alliance share at least equal to the buyer's, such as
        // 5 and 5, gets the good color. A smaller share gets the neutral color, and no share at
        // all means buyer-only.
        theyGainContainer.SetActive(package.forGuild > 0);
        if (package.forGuild > 0)
        {
            this.theyGetAmountLabel.text = LS.ToMyUpper(LS.Format("w.pick.text.X_hacks", package.forGuild));
            if (package.forGuild >= package.forMe)
            {
                packageName.color = master.styles.goodAmountText;
                this.packageName.text = LS.ToMyUpper(LS.Get("w.buyhack.title.pack_big_all"));
            }
            else
            {
                packageName.color = master.styles.neutralAmountText;
                this.packageName.text = LS.ToMyUpper(LS.Get("w.buyhack.title.pack_all"));
            }
        }
        else
        {
            packageName.color = master.styles.neutralAmountText;
            this.packageName.text = LS.ToMyUpper(LS.Get("w.buyhack.title.pack_me_only"));
        }

        // A token price takes precedence; the cash price shows only when tokenCost is zero or
        // less.
        if (this.package.tokenCost > 0)
        {
            this.tokenCostIndicator.SetActive(true);
            this.cashCostIndicator.SetActive(false);
            this.cost.text = package.tokenCost.ToString();
        }
        else
        {
            this.tokenCostIndicator.SetActive(false);
            this.cashCostIndicator.SetActive(true);
            this.cost.text = package.cashCost.ToString();
        }

        gameObject.SetActive(true);
    }

    #region Button Functions

    public void PurchaseClicked()
    {
        // Ignored unless the buy hack popup is open. The out-of-cash popup calls this method
        // again, so the retry passes this check too.
        if (!master.popups.IsActive(PopupId.buyHackPopup))
        {
            return;
        }
        int tokenCost = package.tokenCost;
        int cashCost = package.cashCost;
        // A package with neither a positive token cost nor a positive cash cost buys nothing here.
        if (tokenCost > 0)
        {
            // When UseTokens returns false, nothing is bought and the out-of-tokens popup opens
            // instead.
            if (master.pdata.UseTokens(tokenCost, AnalyticsHub.SINK_GUILD_HACKS))
            {
                HacksBought();
            }
            else
            {
                master.popups.Show(PopupId.outOfTokens, true);
            }
        }
        else if (package.cashCost > 0)
        {
            // A cost of 500 with 320 cash leaves 180 missing. The out-of-cash popup is given that
            // gap, its token price for the player's level, and this method as the retry callback.
            int missingCash = cashCost - master.pdata.cash;
            if (missingCash > 0)
            {
                OutOfCashPopup.instance.Activate(missingCash, Config.MetaBalance.TokenCostOfMissingCash(missingCash, master.pdata.LimitedPlayerLevel()), AnalyticsHub.SINK_MISSING_CASH_HACKS, PurchaseClicked);
            }
            else
            {
                // Cash is deducted before the use is tracked and the hacks are granted.
                master.pdata.UseCash(cashCost);
                AnalyticsHub.TrackCashUse(AnalyticsHub.SINK_GUILD_HACKS, cashCost, master.pdata.usedTokensForCash);
                HacksBought();
            }
        }
    }

    private void HacksBought()
    {
        // Reads Alliance.my.level, so a current alliance is needed when a purchase succeeds.
        AnalyticsHub.TrackBuyHacks(sale, package, Alliance.my.level);
        master.alliances.BoughtHacks(sale, package);
        BuyHackPopup.instance.UpdateCount();
    }
    #endregion
}
