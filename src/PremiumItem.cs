using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

// Premium item.
//
// Show various info about a premium product.
[UsedImplicitly]
public class PremiumItem : MonoBehaviour {

    public Text titleLabel;
    public Text currencyLabel;

    public Text tokenLabel;

    public GameObject dailyCrystalsContainer;
    public GameObject crystalsContainer;
    public Text dailyCrystalsTotalLabel;
    public Text dailyCrystalInDaysLabel;
    public GameObject[] crystalPacks;

    private ProductDefinition product;

    // Init the product.

    public void Init(ProductDefinition product) {
        this.product = product;
        
        // Ids not listed here keep pack 0, so an unknown product shows the first pack's art.
        var packno = 0;
        if (product.productId == "com.belvomex.robocide.daily.2") packno = 0;
        else if (product.productId == "com.belvomex.robocide.daily.5") packno = 1;
        else if (product.productId == "com.belvomex.robocide.tokens.2") packno = 2;
        else if (product.productId == "com.belvomex.robocide.tokens.5") packno = 3;
        else if (product.productId == "com.belvomex.robocide.tokens.10") packno = 4;
        else if (product.productId == "com.belvomex.robocide.tokens.20") packno = 5;
        else if (product.productId == "com.belvomex.robocide.tokens.50") packno = 6;
        else if (product.productId == "com.belvomex.robocide.tokens.60") packno = 7;
        
        // Exactly one pack visual stays on; if packno is past the end of crystalPacks, none shows.
        for (var i = 0; i < crystalPacks.Length; i++) crystalPacks[i].SetActive(i == packno);

        titleLabel.text = product.localTitle;
        currencyLabel.text = product.localFormattedPrice;

        // Both containers are set on every Init, so only the one matching the product type is
        // visible and any other type hides both.
        crystalsContainer.SetActive(product.productType == ProductType.tokens);
        dailyCrystalsContainer.SetActive(product.productType == ProductType.daily);

        if (product.productType == ProductType.tokens) {
            tokenLabel.text = product.tokens.ToString();
        }
        else if (product.productType == ProductType.daily) {
            // The total is chests times tokens per chest; e.g. 30 chests at 5 tokens each shows
            // 150.
            dailyCrystalsTotalLabel.text =
                (product.dailyTokenChests * Config.MetaBalance.tokensFromDailyTokenChest).ToString();
            dailyCrystalInDaysLabel.text = LS.Format("w.premium.text.in_X_days", product.dailyTokenChests);
        }
    }
    
    // Clicked - make the purchase.

    public void Clicked() {
        // If this call isn't active, ignore it: this a safe guard againt pressing the purchase button
        // multiple times before all switches in the IAP interface properly update.
        if (!NanoMainLoop.instance.popups.IsActive(PopupId.premiumShop)) return;
        
        // Has the player already have a daily mine active? If so, give them a confirmation prompt because this purchase
        // 'stacks'.
        if (product.productType == ProductType.daily && NanoPart.PartCount(NanoPart.Core.daily_tokens) > 0) {
            // ReallyClicked is passed as the confirm action, so the stacking purchase waits for
            // the player's answer.
            ConfirmGenericPopup.instance.Activate(
                LS.Get("w.premium.title.confirm_stacking"), 
                LS.Get("w.premium.text.confirm_stacking"), 
                ReallyClicked);
        }
        else {
            ReallyClicked();
        }
    }
    
    // Really clicked - actually proceed with the purchase.

    [UsedImplicitly]
    public void ReallyClicked() {
        // Both the direct path and the confirmed path end here, so the purchase is started in one
        // place only.
        PremiumShopWindow.instance.Purchase(product);
    }
    
    // Info clicked.
    
    public void InfoClicked() {
        NanoMainLoop.instance.infoOverlay.InitForSimpleTip(this.gameObject, 30, true);
    }
}
