/*
 * Describes one trader offer (kind, item id, quantity, price, currency, discount percent and
 * remaining stock) and applies it when bought. The static factories take base prices from
 * Config.MetaBalance, fold any discount into the cost with integer arithmetic, and keep the
 * percent for reporting. Bought decrements the stock, grants the reward according to kind and id,
 * reports the purchase category to analytics, then refreshes the HUD and notifications. Bought
 * does not deduct the price; callers read cost and costAsTokens for that.
 */
using System;

public class Merchandise
{
	public Merchandise(Merchandise.Type itype, int id, int count, int cost, bool costAsTokens = false, int discount = 0, int left = 1)
	{
		this.itype = itype;
		this.id = id;
		this.count = count;
		this.cost = cost;
		this.costAsTokens = costAsTokens;
		this.left = left;
		this.discountPercent = discount;
	}

	public bool IsTickets()
	{
		// True only for part offers whose id is the farm ticket part, which is what
		// TicketMerchandise builds.
		return this.itype == Merchandise.Type.part && this.id == (int)NanoPart.Core.farm_ticket;
	}

	/// <summary>
	/// Decrements left before anything else, for every kind, and returns the analytics category.
	/// For kinds other than part, botPiece and videoAd the category stays "??".
	/// </summary>
	public string Bought()
	{
		NanoMainLoop master = NanoMainLoop.instance;
		this.left--;
		string category = "??";
		int gearLevel = 0;
		if (this.itype == Merchandise.Type.part)
		{
			// Part id 1 is paid out as cash rather than added as a part; MetalMerchandise builds
			// offers with this id.
			if (this.id == 1)
			{
				master.pdata.AwardCash(this.count, AnalyticsHub.GAIN_TRADER);
				category = AnalyticsHub.SHOP_METAL;
			}
			else
			{
				if (this.id != (int)NanoPart.Core.farm_ticket)
				{
					NanoPart.AddPart(this.id, this.count);
					// Drop parts are checked first, then bot gear, then everything else counts as
					// general gear. Gear level is recorded only on this branch and stays 0 for
					// cash and tickets.
					category = ((!NanoPart.IsDrop(this.id)) ? ((!NanoPart.BotGear(this.id)) ? AnalyticsHub.SHOP_GEAR : AnalyticsHub.SHOP_BOT_GEAR) : AnalyticsHub.SHOP_DROP);
					gearLevel = NanoPart.GearLevel(this.id);
				}
				else
				{
					NanoPart.AddPart(this.id, this.count);
					category = AnalyticsHub.SHOP_AI;
				}
			}
			// Runs after every part grant, including the cash payout for id 1.
			master.pdata.UpdateBotFlags();
		}
		else if (this.itype == Merchandise.Type.botPiece)
		{
			// For bot pieces, id holds a NanoBotModel.Type value, which is cast back to find the
			// model.
			master.pdata.AwardHeroPiece(NanoBotModel.Find((NanoBotModel.Type)this.id));
			category = AnalyticsHub.SHOP_BOT_PIECE;
		}
		else if (this.itype == Merchandise.Type.videoAd)
		{
			// Ad rewards follow the same id 1 rule: cash for id 1, otherwise a part.
			if (this.id == 1)
			{
				master.pdata.AwardCash(this.count, AnalyticsHub.GAIN_AD);
			}
			else
			{
				NanoPart.AddPart(this.id, this.count);
			}
			category = AnalyticsHub.SHOP_VIDEO_AD;
		}
		AnalyticsHub.TrackTraderPurchase(category, gearLevel, this.discountPercent > 0, this.costAsTokens);
		// These bookkeeping steps run for every kind once the grant is done.
		master.pdata.MerchantItemBought();
		master.metaHud.Refresh(false);
		master.meta.InitNotifications();
		return category;
	}

	public static Merchandise PartMerchandise(int id, int count, bool giveDiscount, int maxBotLevel, bool onlyCash = false)
	{
		bool tokenCost = false;
		int cost = Config.MetaBalance.DropMerchantCost(id, count);
		if (giveDiscount)
		{
			// Integer division truncates, so a base cost of 125 becomes 125 * 7 / 10 = 87.
			cost = cost * 7 / 10;
		}
		return new Merchandise(Merchandise.Type.part, id, count, cost, tokenCost, (!giveDiscount) ? 0 : 30, 1);
	}

	public static Merchandise GearMerchandise(int id, bool giveDiscount)
	{
		int cost = Config.MetaBalance.GearMerchantTokenCost(id);
		int gearLevel = NanoPart.GearLevel(id);
		// Gear below level 4 is never discounted, even when the caller asks for it, so its
		// discountPercent is 0.
		if (gearLevel < 4)
		{
			giveDiscount = false;
		}
		if (giveDiscount)
		{
			// For example, 55 tokens becomes 55 * 8 / 10 = 44.
			cost = cost * 8 / 10;
		}
		return new Merchandise(Merchandise.Type.part, id, 1, cost, true, (!giveDiscount) ? 0 : 20, 1);
	}

	public static Merchandise MetalMerchandise(int cnt, int maxBotLevel, bool giveDiscount)
	{
		int discount = 0;
		int cost;
		if (giveDiscount)
		{
			discount = 20;
			// The discount reduces the quantity passed to the price function, not the price. For
			// example, 50 metal is priced as 40 but still grants 50.
			cost = Config.MetaBalance.MetalPileTokenCost(cnt * 8 / 10, maxBotLevel);
		}
		else
		{
			cost = Config.MetaBalance.MetalPileTokenCost(cnt, maxBotLevel);
		}
		return new Merchandise(Merchandise.Type.part, 1, cnt, cost, true, discount, 1);
	}

	public static Merchandise TicketMerchandise(int count)
	{
		// The price scales linearly with count. Tickets are always priced in cash and never
		// discounted.
		int cost = Config.MetaBalance.TicketMerchantCost() * count;
		return new Merchandise(Merchandise.Type.part, (int)NanoPart.Core.farm_ticket, count, cost, false, 0, 1);
	}

	public static Merchandise BotPieceMerchandise(NanoBotModel nb, bool giveDiscount, bool tokenCost = false)
	{
		int cashCost = Config.MetaBalance.BotPieceCost(nb.piecesNeeded);
		if (giveDiscount)
		{
			// The discount is taken on the cash price before any token conversion, so the token
			// price is derived from the discounted cash price.
			cashCost = cashCost * 8 / 10;
		}
		if (tokenCost)
		{
			int cost = Config.MetaBalance.BotPieceTokenCost(cashCost);
			return new Merchandise(Merchandise.Type.botPiece, (int)nb.btype, 1, cost, true, (!giveDiscount) ? 0 : 20, 1);
		}
		return new Merchandise(Merchandise.Type.botPiece, (int)nb.btype, 1, cashCost, false, (!giveDiscount) ? 0 : 20, 1);
	}

	public static Merchandise VideoAdMerchandise(int playerLevel)
	{
		// A free offer (cost 0) that grants the configured cash amount through id 1. It can be
		// taken videoAdsPerTrader times.
		return new Merchandise(Merchandise.Type.videoAd, 1, Config.MetaBalance.videoAdReward, 0, false, 0, Config.MetaBalance.videoAdsPerTrader);
	}

	public Merchandise.Type itype;

	public int id;

	public int count;

	/// <summary>
	/// Purchases still allowed for this offer; Bought lowers it by one on each purchase.
	/// </summary>
	public int left;

	public int cost;

	/// <summary>
	/// True when cost is in tokens, false when it is in cash.
	/// </summary>
	public bool costAsTokens;

	/// <summary>
	/// Discount already folded into cost; the factories set it to 0, 20 or 30.
	/// </summary>
	public int discountPercent;

	public enum Type
	{
		none,
		part,
		botPiece,
		hack,
		videoAd
	}
}
