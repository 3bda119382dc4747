using System;
using System.Linq;
using Prime31;
using Xunit;

// The trader, its video ad, the token packs, the daily chest, the shortfall windows and the
// coupon. They sit behind the genuine-app check, so each starts from the window its job starts from.
public class EconomyTests : GameTest
{
	// The trader's rows, in the order of pdata.merchandise.
	static MerchantItem[] OpenTrader()
	{
		ShopWindow.Activate(PopupId.mainMenu);
		Frames(10);
		return ShopWindow.instance.merchantItemCollection.GetCollection<MerchantItem>();
	}

	// The token shop's row for the first product of that type (rows follow the active products).
	static PremiumItem OpenTokenShopAt(ProductType type, out ProductDefinition product)
	{
		PremiumShopWindow.Activate();
		Frames(10);
		ProductDefinition[] active = StoreHub.instance.definedProducts.Where(p => p.active).ToArray();
		int i = Array.FindIndex(active, p => p.productType == type);
		product = active[i];
		return PremiumShopWindow.instance.premiumItems.GetCollection<PremiumItem>()[i];
	}

	// A new player is offered the tank's piece for cash; buying it through the summary pays it
	// and, the piece being the last one missing, unlocks the tank.
	[Fact]
	public void BuyingATraderOfferPaysItsPriceAndGivesIt()
	{
		NanoMainLoop loop = PastTraining();
		MerchantItem[] rows = OpenTrader();
		int i = loop.pdata.merchandise.FindIndex(m => m.itype == Merchandise.Type.botPiece && !m.costAsTokens);
		Merchandise offer = loop.pdata.merchandise[i];
		NanoBotModel titan = NanoBotModel.Find((NanoBotModel.Type)offer.id);
		Assert.Equal(NanoBotModel.tank, titan);
		Assert.Equal(0, titan.level);
		int cash = loop.pdata.cash;

		rows[i].Clicked();
		Frames(10);
		Assert.Equal(PopupId.summary, loop.popups.ActiveId());
		Assert.Equal(offer.cost.ToString(), SummaryPopup.instance.purchaseCostLabel.text);
		SummaryPopup.instance.PurchaseClicked();
		Frames(10);

		Assert.Equal(cash - offer.cost, loop.pdata.cash);
		Assert.Equal(1, titan.level);
		Assert.Equal(0, offer.left);
		Assert.True(rows[i].soldOutOverlay.activeSelf);
		Assert.Equal(PopupId.titanUnlockedPopup, loop.popups.ActiveId());
	}

	// The trader sells no more farm tickets to a player who holds more than the reserve.
	[Fact]
	public void TheTraderSellsNoTicketsAboveTheReserve()
	{
		NanoMainLoop loop = PastTraining();
		NanoPart.AddPart(NanoPart.Core.farm_ticket, 100);
		MerchantItem[] rows = OpenTrader();
		int i = loop.pdata.merchandise.FindIndex(m => m.IsTickets());

		rows[i].Clicked();
		Frames(10);
		SummaryPopup.instance.PurchaseClicked();
		Frames(10);

		Assert.Equal(PopupId.cannotBeDoneGenericPopup, loop.popups.ActiveId());
		Assert.Equal(100, NanoPart.PartCount(NanoPart.Core.farm_ticket));
		Assert.Equal(1, loop.pdata.merchandise[i].left);
	}

	// The early restock costs the tokens its label shows and starts a new period.
	[Fact]
	public void RestockingTheTraderEarlyCostsTokens()
	{
		NanoMainLoop loop = PastTraining();
		OpenTrader();
		Merchandise[] before = loop.pdata.merchandise.ToArray();
		int tokens = loop.pdata.tokens;

		ShopWindow.instance.RefreshNowClicked();
		int cost = int.Parse(ShopWindow.instance.refreshNowCostLabel.text);
		Frames(10);
		ConfirmGenericPopup.instance.ConfirmClicked();
		Frames(10);

		Assert.True(cost > 0);
		Assert.Equal(tokens - cost, loop.pdata.tokens);
		Assert.DoesNotContain(loop.pdata.merchandise, m => before.Contains(m));
		bool due;
		Assert.Equal(Config.MetaBalance.shopRefreshFrequency, loop.pdata.SecondsToNextMerchandiseBatch(NanoMeta.instance.ServerTimeNow(), out due));
	}

	// The blank ad plays to its end on a later frame; only then is the free metal given.
	[Fact]
	public void WatchingTheVideoAdGivesTheFreeMetal()
	{
		NanoMainLoop loop = PastTraining();
		MerchantItem[] rows = OpenTrader();
		Merchandise ad = loop.pdata.merchandise[0];
		Assert.Equal(Merchandise.Type.videoAd, ad.itype);
		Assert.False(rows[0].videoAdLoadingContainer.activeSelf);
		int cash = loop.pdata.cash;

		rows[0].Clicked();
		Assert.Equal(cash, loop.pdata.cash);
		Frames(3);

		Assert.Equal(cash + Config.MetaBalance.videoAdReward, loop.pdata.cash);
		Assert.Equal(Config.MetaBalance.videoAdsPerTrader - 1, ad.left);
	}

	// The offer ends after its views; a click on the sold-out offer plays nothing.
	[Fact]
	public void TheVideoOfferEndsAfterItsViews()
	{
		NanoMainLoop loop = PastTraining();
		MerchantItem[] rows = OpenTrader();
		for (int i = 0; i < Config.MetaBalance.videoAdsPerTrader; i++) {
			rows[0].Clicked();
			Frames(3);
		}
		int cash = loop.pdata.cash;

		rows[0].Clicked();
		Frames(3);

		Assert.Equal(cash, loop.pdata.cash);
		Assert.True(rows[0].soldOutOverlay.activeSelf);
	}

	// A paid pack is checked by the backend, credited, saved, and its order consumed.
	[Fact]
	public void APaidTokenPackCreditsItsTokens()
	{
		NanoMainLoop loop = PastTraining();
		ProductDefinition product;
		PremiumItem item = OpenTokenShopAt(ProductType.tokens, out product);
		int tokens = loop.pdata.tokens;

		GoogleIAB.PayNextPurchase();
		item.Clicked();
		RunUntil(() => StoreHub.instance.state == StoreHub.State.donePurchase);
		Frames(2);

		Assert.Equal(tokens + product.tokens, loop.pdata.tokens);
		Assert.Equal(product.tokens, loop.pdata.tokensBought);
		Assert.False(loop.pdata.shouldSerialize);
		Assert.Single(StoreHub.instance.usedTransactionIds);
		Assert.True(PremiumShopWindow.instance.purchaseDoneOverlay.activeSelf);
		PremiumShopWindow.instance.DismissStateClicked();
		Assert.Equal(StoreHub.State.ready, StoreHub.instance.state);
	}

	// The billing stand-in answers unpaid: the purchase fails and nothing is credited.
	[Fact]
	public void AnUnpaidPurchaseFailsAndCreditsNothing()
	{
		NanoMainLoop loop = PastTraining();
		ProductDefinition product;
		PremiumItem item = OpenTokenShopAt(ProductType.tokens, out product);
		int tokens = loop.pdata.tokens;

		item.Clicked();
		Frames(30);

		Assert.Equal(StoreHub.State.failedPurchase, StoreHub.instance.state);
		Assert.True(PremiumShopWindow.instance.purchaseFailedOverlay.activeSelf);
		Assert.Equal(tokens, loop.pdata.tokens);
		Assert.Empty(StoreHub.instance.usedTransactionIds);
	}

	// Daily chests stack only after the player agrees; once bought, today's chest is offered.
	[Fact]
	public void BuyingMoreDailyChestsAsksFirst()
	{
		NanoMainLoop loop = PastTraining();
		loop.pdata.BoughtDaily(1);
		ProductDefinition product;
		PremiumItem item = OpenTokenShopAt(ProductType.daily, out product);

		GoogleIAB.PayNextPurchase();
		item.Clicked();
		Frames(10);
		Assert.Equal(PopupId.genericConfirmPopup, loop.popups.ActiveId());
		Assert.Equal(StoreHub.State.ready, StoreHub.instance.state);
		ConfirmGenericPopup.instance.ConfirmClicked();
		RunUntil(() => StoreHub.instance.state == StoreHub.State.donePurchase);

		Assert.Equal(1 + product.dailyTokenChests, NanoPart.PartCount(NanoPart.Core.daily_tokens));
		PremiumShopWindow.instance.DismissStateClicked();
		Frames(10);
		Assert.Equal(PopupId.dailyReward, loop.popups.ActiveId());
	}

	// A chest gives its tokens once per server day.
	[Fact]
	public void TheDailyChestGivesItsTokensOncePerDay()
	{
		NanoMainLoop loop = PastTraining();
		loop.pdata.BoughtDaily(2);
		int tokens = loop.pdata.tokens;
		PopupId shown = loop.popups.ActiveId();

		loop.HandleDailyRewards();
		Frames(10);
		Assert.Equal(PopupId.dailyReward, loop.popups.ActiveId());
		Assert.Equal(LS.Format("w.daily.text.mined_x_y_left", Config.MetaBalance.tokensFromDailyTokenChest, 1),
			loop.popups.activePopup.GetComponent<DailyRewardPopup>().mainText.text);
		loop.popups.activePopup.GetComponent<DailyRewardPopup>().ClaimClicked();
		Frames(10);

		Assert.Equal(tokens + Config.MetaBalance.tokensFromDailyTokenChest, loop.pdata.tokens);
		Assert.Equal(1, NanoPart.PartCount(NanoPart.Core.daily_tokens));
		Assert.Equal(shown, loop.popups.ActiveId());
		loop.HandleDailyRewards();
		Frames(10);
		Assert.Equal(shown, loop.popups.ActiveId());
	}

	// Deploying without energy offers a full refill for tokens, back on the planning window.
	[Fact]
	public void OutOfEnergyARefillIsBoughtWithTokens()
	{
		NanoMainLoop loop = StartGame();
		RunUntil(() => loop.map.mapRoot != null);
		while (loop.pdata.energy > 0)
			loop.pdata.UseEnergy(NanoMeta.instance.ServerTimeNow());
		int tokens = loop.pdata.tokens;

		PlanningWindow.instance.DeployClicked();
		Frames(10);
		Assert.Equal(PopupId.outOfEnergy, loop.popups.ActiveId());
		loop.popups.activePopup.GetComponent<OutOfEnergyWindow>().BuyEnergyClicked();
		Frames(10);

		Assert.Equal(tokens - Config.MetaBalance.buyFullEnergyTokenCost, loop.pdata.tokens);
		Assert.True(loop.pdata.HasMaxEnergy());
		Assert.Equal(PopupId.gamePlanning, loop.popups.ActiveId());
	}

	// Short of tokens for a PvP energy refill, the player is sent on to the token shop.
	[Fact]
	public void ShortOfTokensTheRefillLeadsToTheTokenShop()
	{
		NanoMainLoop loop = PastTraining();
		loop.pdata.UseTokens(loop.pdata.tokens - 1);
		loop.pdata.UsePvpEnergy(NanoMeta.instance.ServerTimeNow());
		loop.popups.Show(PopupId.outOfPvpEnergy, true);
		Frames(10);

		loop.popups.activePopup.GetComponent<OutOfPvpEnergyWindow>().BuyEnergyClicked();
		Frames(10);
		Assert.Equal(PopupId.outOfTokens, loop.popups.ActiveId());
		Assert.False(loop.pdata.HasMaxPvpEnergy());
		Assert.Equal(1, loop.pdata.tokens);
		loop.popups.activePopup.GetComponent<TokenShopPopup>().ToTokenShopClicked();
		Frames(10);

		Assert.Equal(PopupId.premiumShop, loop.popups.ActiveId());
	}

	// Short of cash at the trader, tokens make up the difference and the purchase goes on.
	[Fact]
	public void ShortOfCashTokensCoverTheDifference()
	{
		NanoMainLoop loop = PastTraining();
		MerchantItem[] rows = OpenTrader();
		int i = loop.pdata.merchandise.FindIndex(m => m.itype == Merchandise.Type.botPiece && !m.costAsTokens);
		Merchandise offer = loop.pdata.merchandise[i];
		loop.pdata.UseCash(loop.pdata.cash - offer.cost + 100);
		int tokens = loop.pdata.tokens;
		int tokenCost = Config.MetaBalance.TokenCostOfMissingCash(100, loop.pdata.MaxBotLevel());

		rows[i].Clicked();
		Frames(10);
		SummaryPopup.instance.PurchaseClicked();
		Frames(10);
		Assert.Equal(PopupId.outOfCash, loop.popups.ActiveId());
		Assert.Equal(tokenCost.ToString(), OutOfCashPopup.instance.tokenCostLabel.text);
		OutOfCashPopup.instance.UseTokensClicked();
		Frames(10);

		Assert.Equal(tokens - tokenCost, loop.pdata.tokens);
		Assert.Equal(0, loop.pdata.cash);
		Assert.Equal(0, offer.left);
	}

	// The trader's coupon button opens the coupon window; every number is rejected after the
	// check's wait (its prize is always 0), and nothing is given.
	[Fact]
	public void EveryCouponCodeIsRejected()
	{
		NanoMainLoop loop = PastTraining();
		OpenTrader();
		int tokens = loop.pdata.tokens, cash = loop.pdata.cash;
		ShopWindow.instance.EnterPromotionalCodeClicked();
		Frames(10);
		Assert.Equal(PopupId.enterCoupon, loop.popups.ActiveId());
		CouponPopup coupon = loop.popups.activePopup.GetComponent<CouponPopup>();

		coupon.couponInputField.text = "123456";
		coupon.EnterCouponDone();
		Assert.True(coupon.processingContent.activeSelf);
		Frames(100);

		Assert.Equal(LS.Get("w.coupon.text.wrong_code"), coupon.errorLabel.text);
		Assert.False(coupon.processingContent.activeSelf);
		Assert.Equal(tokens, loop.pdata.tokens);
		Assert.Equal(cash, loop.pdata.cash);
		coupon.CloseMeClick();
		Frames(10);
		Assert.Equal(PopupId.shop, loop.popups.ActiveId());
	}

	// A code that is no number is turned away at once.
	[Fact]
	public void ACouponThatIsNoNumberIsRefusedAtOnce()
	{
		NanoMainLoop loop = PastTraining();
		OpenTrader();
		ShopWindow.instance.EnterPromotionalCodeClicked();
		Frames(10);
		CouponPopup coupon = loop.popups.activePopup.GetComponent<CouponPopup>();

		coupon.couponInputField.text = "FREE";
		coupon.EnterCouponDone();

		Assert.Equal(LS.Get("w.coupon.text.bad_code"), coupon.errorLabel.text);
		Assert.False(coupon.processingContent.activeSelf);
	}
}
