/*
 * Shows the merchant's current merchandise, a countdown to the next batch, and the token price of
 * skipping that wait. The per-frame ExtraUpdate asks the player data how long until the next
 * batch. It calls Refresh when a batch is due, and otherwise updates the countdown and the cost.
 * Refresh regenerates the merchandise and re-initialises the item views. ReallyRefresh charges
 * refreshCost first and then forces a new batch.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopWindow: PanelWindow
{
    public Collection merchantItemCollection;
    public Text nextSelectionCountdownTimer;
    public Text refreshNowCostLabel;

	/// <summary>
	/// Created once, on the first Refresh, sized to the merchandise count at that time, and reused
	/// afterwards. The fill loop stops at the shorter of this array and the merchandise list.
	/// </summary>
	private MerchantItem[] merchantItems;
	/// <summary>
	/// Token price of skipping the wait. ExtraUpdate and Refresh recompute it, RefreshNowClicked
	/// shows it in the confirmation, and ReallyRefresh charges it.
	/// </summary>
	private int refreshCost;

	/// <summary>
	/// Set in Prepare. Both the static Activate and other windows reach the shop through it, so
	/// Prepare must run first.
	/// </summary>
	public static ShopWindow instance;

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	protected override void ExtraShow()
	{
	    Refresh();
	}

	protected override void ExtraUpdate()
	{
		bool shouldRefresh;
		int secondsLeft;
		secondsLeft = master.pdata.SecondsToNextMerchandiseBatch(master.meta.ServerTimeNow(), out shouldRefresh);
		if( shouldRefresh )
		{
			Refresh();
		}
		else if( secondsLeft > 0 )
		{
            nextSelectionCountdownTimer.text = PUtils.CooldownToString(secondsLeft, true, false);
			// The price is recomputed on every update from the seconds still left, so it falls as
			// the timer runs down.
			refreshCost = Config.MetaBalance.TokenCostOfTimeJump(secondsLeft);
            refreshNowCostLabel.text = refreshCost.ToString();
		}
		else
		{
            nextSelectionCountdownTimer.text = string.Empty;
		}
	}

	public void Refresh()
	{
		master.pdata.RefreshMerchandise(master.meta.ServerTimeNow(), false);
		master.pdata.freshMerchandise = false;
		if( merchantItems == null )
		merchantItems = merchantItemCollection.Create<MerchantItem>(master.pdata.merchandise.Count);
		for(int i = 0; i < merchantItems.Length && i < master.pdata.merchandise.Count; i++)
		{
			merchantItems[i].Init(master.pdata.merchandise[i]);
		}

		// A new batch has just arrived, so the full refresh period remains and the price is that
		// of the whole period.
		refreshCost = Config.MetaBalance.TokenCostOfTimeJump(Config.MetaBalance.shopRefreshFrequency);
        refreshNowCostLabel.text = refreshCost.ToString();
        nextSelectionCountdownTimer.text = string.Empty;
	}

	public void EnterPromotionalCodeClicked()
	{
		master.popups.Show(PopupId.enterCoupon, true);
	}

	public void RefreshNowClicked()
	{
        // Clicks are ignored unless the shop popup is active.
        if( !master.popups.IsActive(PopupId.shop) )
            return;
		ConfirmGenericPopup.instance.Activate(LS.Get("w.shop.title.skip_timer_confirmation"),
            LS.Get("w.shop.text.skip_timer"), ReallyRefresh, refreshCost);
	}

	public void ReallyRefresh()
    {
        // If the tokens cannot be paid, the out-of-tokens popup is shown and the merchandise is
        // left as it is.
        if( master.pdata.UseTokens(refreshCost, AnalyticsHub.SINK_SHOP_REFRESH) )
		{
			master.pdata.RefreshMerchandise(master.meta.ServerTimeNow(), true);
			Refresh();
		}
		else
		{
            master.popups.Show(PopupId.outOfTokens, true);
        }
	}

	public static void Activate(PopupId back)
	{
        // Stores the popup the shop should return to.
        instance.returnPopupId = back;
		instance.master.popups.Show(PopupId.shop);
	}

    public void PremiumShopClicked()
    {
        PremiumShopWindow.ActivateFromTrader();
    }

}
