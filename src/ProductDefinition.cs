/*
 * Holds one store product: its server definition (id, active flag, token amount or daily chest
 * count) plus local display data. The display data is filled either from a Google SKU or from a
 * price tier for testing.
 */
using Boomlagoon.JSON;
using Prime31;

public class ProductDefinition {
    public string productId;
    public bool active;
    public int tokens;
    public int dailyTokenChests;
    public ProductType productType;

    public string localTitle;
    public float localPrice;
    public string localCurrencyCode;
    public string localFormattedPrice;
    public GoogleSkuInfo googleSkuInfo;

    public ProductDefinition(JSONObject obj) {
        productId = obj.GetString("productId");
        active = obj.GetBoolean("active");
        tokens = PUtils.GetInt(obj, "tokens");
        dailyTokenChests = PUtils.GetInt(obj, "dailyChests");
        // Tokens win over daily chests; with neither, productType keeps its default.
        if (tokens > 0) {
            productType = ProductType.tokens;
        } else if (dailyTokenChests > 0) {
            productType = ProductType.daily;
        }
    }

    public void FillFromGoogleProduct(GoogleSkuInfo sku) {
        // Text from the first parenthesis onward is dropped from the title.
        int paren = sku.title.IndexOf('(');
        if (paren >= 0) {
            localTitle = sku.title.Substring(0, paren);
        } else {
            localTitle = sku.title;
        }
        // Micros convert to units, for example 1990000 becomes 1.99.
        localPrice = sku.priceAmountMicros / 1000000.0f;
        localFormattedPrice = sku.price;
        localCurrencyCode = sku.priceCurrencyCode;
        googleSkuInfo = sku;
    }

    public bool HasSource() {
        return googleSkuInfo != null;
    }

    public void FillAsFakeLocals(string identifier) {
        float price = StoreHub.PriceTier(identifier);
        if (price == 60) // Last is 100$
            price = 100;
        // For example, a tier price of 5 is shown as 4.99, and tier 60 is shown as 99.99.
        price -= 0.01f;
        localTitle = identifier;
        localPrice = price;
        localFormattedPrice = "$" + price;
        localCurrencyCode = "USD";
    }
}
