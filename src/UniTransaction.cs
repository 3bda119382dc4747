/*
 * Wraps a Google Play purchase behind a platform-neutral transaction interface, with a fake
 * subclass for testing that supplies its own ids.
 */
using Prime31;

public class UniTransaction {
    public string platform;
    public GooglePurchase purchase;
    public string receipt;

    public UniTransaction() {
    }

    public UniTransaction(GooglePurchase purchase) {
        this.purchase = purchase;
        this.receipt = string.Empty;
        this.platform = "google";
    }

    public virtual string TransactionId() {
        return purchase.orderId;
    }

    public virtual string ProductId() {
        return purchase.productId;
    }

    public string Base64Receipt() {
        return receipt;
    }

    public void FinishTransaction() {
        // Consumes the purchase by product id through the Google billing plugin.
        GoogleIAB.consumeProduct(purchase.productId);
    }
}

/// <summary>
/// Carries only a product id; both id methods are overridden so they do not read a purchase.
/// </summary>
public class FakeTransaction : UniTransaction {
    string productId;

    public FakeTransaction(string productId) {
        this.productId = productId;
    }

    public override string TransactionId() {
        return "fake-" + productId;
    }

    public override string ProductId() {
        return productId;
    }
}
