/*
 * Singleton window that lists the store's products and shows overlays for its processing,
 * unavailable, done and failed states. On show it clears any finished state, tells StoreHub the
 * game is ready, and refreshes. Each LateUpdate compares StoreHub's state with the last one seen
 * and refreshes only when it changes. Purchases are passed to StoreHub, and the state changes that
 * follow drive the overlays.
 */
using UnityEngine;

public class PremiumShopWindow : PanelWindow
{
	public PremiumShopWindow()
	{
	}

	public override void Prepare()
	{
		PremiumShopWindow.instance = this;
		base.Prepare();
		this.returnPopupId = PopupId.none;
	}

	private void LateUpdate()
	{
		StoreHub.State state = StoreHub.instance.state;
		// Refresh rebuilds the product list, so it runs only when the state changes, not every
		// frame.
		if (state != this.oldState)
		{
			this.oldState = state;
			this.Refresh();
		}
	}

	protected override void ExtraShow()
	{
		// Clearing first keeps a done or failed result from an earlier visit from showing again.
		StoreHub.instance.DismissFinalState();
		StoreHub.instance.GameReadyForStore();
		this.oldState = StoreHub.instance.state;
		this.Refresh();
	}

	private void Refresh()
	{
		this.notAvailableAtAllContent.SetActive(false);
		this.processingOverlay.SetActive(StoreHub.instance.Processing());
		this.cannotUseOverlay.SetActive(StoreHub.instance.CannotShop());
		this.purchaseDoneOverlay.SetActive(this.oldState == StoreHub.State.donePurchase);
		this.purchaseFailedOverlay.SetActive(this.oldState == StoreHub.State.failedPurchase);
		bool canList = StoreHub.instance.CanListProducts();
		this.premiumItems.gameObject.SetActive(canList);
		if (canList)
		{
			// One entry is created per active product. The loop walks all defined products and
			// fills entries in order for the active ones only, so the number of active definitions
			// must match activeProducts.
			PremiumItem[] items = this.premiumItems.Create<PremiumItem>(StoreHub.instance.activeProducts, false);
			int itemIndex = 0;
			for (int i = 0; i < StoreHub.instance.definedProducts.Count; i++)
			{
				ProductDefinition productDefinition = StoreHub.instance.definedProducts[i];
				if (productDefinition.active)
				{
					items[itemIndex++].Init(productDefinition);
				}
			}
		}
	}

	public void TraderButtonClicked()
	{
		ShopWindow.Activate(PopupId.mainMenu);
	}

	public void DismissStateClicked()
	{
		// Closing a purchase result hands control to the daily rewards handling.
		StoreHub.instance.DismissFinalState();
		this.master.HandleDailyRewards();
	}

	public void Purchase(ProductDefinition product)
	{
		StoreHub.instance.Purchase(product);
	}

	public static void ActivateFromTrader()
	{
		// Opened from the trader: the tab controls are visible so the player can switch back to
		// the trader.
		PremiumShopWindow.instance.returnPopupId = PopupId.mainMenu;
		PremiumShopWindow.instance.traderTabControls.SetActive(true);
		PremiumShopWindow.instance.master.popups.Show(PopupId.premiumShop, false);
	}

	public static void Activate(PopupId back = PopupId.none)
	{
		PremiumShopWindow.instance.returnPopupId = PopupId.none;
		PremiumShopWindow.instance.traderTabControls.SetActive(false);
		PremiumShopWindow.instance.master.popups.Show(PopupId.premiumShop, true);
	}

	public GameObject processingOverlay;

	public GameObject cannotUseOverlay;

	public GameObject purchaseDoneOverlay;

	public GameObject purchaseFailedOverlay;

	public GameObject notAvailableAtAllContent;

	public Collection premiumItems;

	/// <summary>
	/// Last StoreHub state seen; LateUpdate compares against it to detect changes.
	/// </summary>
	private StoreHub.State oldState;

	public GameObject traderTabControls;

	public static PremiumShopWindow instance;
}
