/*
 * Runs in-app purchasing through the Google billing plugin and keeps one State value that the UI
 * polls through the small query methods. Setup runs DoInit, DoInitStep, billingSupportedEvent,
 * LoadProductsFromGoogle and then queryInventorySucceededEvent. That last step matches store SKUs
 * to the ProductDefinitions sent by the backend and queues purchases still owned on the device.
 * Each purchase, new or pending, goes through the HandleProductBought coroutine: it waits for game
 * data, has the backend verify it with VerifyDone as the callback, grants tokens or daily chests,
 * waits for the save and checks the stored count before finishing the transaction. The transaction
 * id lists are saved with player data so a finished purchase is not granted twice. In the editor
 * the store stays faked and purchases skip all verification.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class StoreHub : MonoBehaviour {

  /// <summary>
  /// The first six values cover setup and the rest cover one purchase in flight. Processing()
  /// counts every value except ready, failedPurchase and donePurchase as busy, so setup and failure
  /// states also block Purchase.
  /// </summary>
  public enum State {
    notReady, // Before even start the mobile store if needed
    initializing, // Before current store back-end init
    loadProducts, // Waiting for store products to get loaded
    cannotUse, // Could not finish init
    cannotPurchase, // Could not load products
    ready, // Can buy and has products from the store (or none)
# region on-the-fly states
    purchasing,    // Selected something, and store is purchasing - check if backend realizes
    verifying,     // For token bought, we need to validate in backend
    storing,       // Purchases in disk in animation
    failedPurchase, // The buying or verifying failed somewhere, persists state until dismissed
    donePurchase   // Indicates that we can let player know it is done
# endregion
  };

  /// <summary>
  /// HandleProductBought changes this only for the purchase the player started; background
  /// purchases leave it alone.
  /// </summary>
  public State state {get; private set;}
  static bool DEBUG_IAPS = false;
  /// <summary>
  /// Start sets this to true and only DoInit clears it, and only outside the editor. While it is
  /// true, purchases skip the Google calls and backend verification, and no transaction ids are
  /// recorded.
  /// </summary>
  private bool fakedStore;
  public List<ProductDefinition> definedProducts{ get; private set;}
  /// <summary>
  /// Counted once from the backend's active flags, then recounted as the number of store SKUs that
  /// matched a definition.
  /// </summary>
  public int activeProducts {get; private set;}

  /// This is an optimization in order to avoid entering loops another time (overkills rendering)
  public List<string> usedTransactionIds;
  /// This is so we don't try to consume again the ones we knew from player data, but we still want to keep in drawer
  public List<string> consumedTransactionIds;

  State postState;
  /// <summary>
  /// The product the player asked for. HandleProductBought compares its product argument with this
  /// to tell a foreground purchase from a background one.
  /// </summary>
  ProductDefinition activePurchase;
  /// <summary>
  /// Non-empty while a backend check is in flight, which makes other HandleProductBought coroutines
  /// wait, so only one verification runs at a time.
  /// </summary>
  string verifiedTransactionId;
  /// <summary>
  /// Filled by VerifyDone; HandleProductBought polls it until it is non-empty.
  /// </summary>
  string verifyResultCode;

  public static StoreHub instance;

  /// <summary>
  /// Purchases the inventory query reported as still owned. TryToConsumeNext takes them from the
  /// front, one per call.
  /// </summary>
  List<Prime31.GooglePurchase> purchaseQueue;
  /// <summary>
  /// The awaiting-verification and purchase-succeeded events can arrive in either order. These hold
  /// whichever came first, so the second one, matched by the purchase's original JSON, can call
  /// StartBought.
  /// </summary>
  string justToVerifyPurchaseJson;
  string justToVerifyReceipt;
  UniTransaction justPurchased;

  /// <summary>
  /// Passed to GoogleIAB.init in DoInitStep.
  /// </summary>
  string googlePublicAppKey = "GOOGLE_PLAY_PUBLIC_KEY_PLACEHOLDER";

  // Placeholders for different reply codes from server
  public static readonly string okReply = "ok";
  /// <summary>
  /// Only okReply lets HandleProductBought grant the product; any other code ends it, and only
  /// reusedReply also finishes the transaction.
  /// </summary>
  public static readonly string retryReply = "retry";
  public static readonly string badReply = "bad";
  public static readonly string wrongReply = "wrong"; // internal only, JSON is mismatched to signature
  public static readonly string reusedReply = "reused"; // internal only, already have seen this receipt and validated


  #region Store interface: at iOS and Android separate implementations

  /// <summary>
  /// HandleProductBought waits while this holds, so pending purchases are granted only after setup
  /// ends.
  /// </summary>
  public bool Initializing() {
    return state == State.notReady || state == State.initializing || state== State.loadProducts;
  }

  public bool WaitingDismiss() {
    return state == State.failedPurchase || state == State.donePurchase;
  }

  public bool Processing() {
    return state != State.ready && !WaitingDismiss();
  }

  public bool CannotShop() {
    return state == State.cannotPurchase || state == State.cannotUse;
  }

  /// <summary>
  /// False during setup even if definitions have arrived, and false for a missing or empty list.
  /// </summary>
  public bool CanListProducts() {
    return !Initializing() && definedProducts != null && definedProducts.Count > 0;
  }

  /// <summary>
  /// Parses the text after the last dot, so "pack.tier.5" gives 5. An id with no dot parses the
  /// whole string, and a tail that is not numeric throws FormatException.
  /// </summary>
  public static int PriceTier (string identifier) {
    return int.Parse(identifier.Substring(identifier.LastIndexOf('.') + 1));
  }

  /// Arrives as an array of product definitions from the backend
  /// We then map them to whatever this platform/store calls.. (query store)
  public void ProductDefinitionsReceived(JSONArray arr) {
    // The existing list is reused, so anything holding a reference to definedProducts sees the new
    // contents.
    if (definedProducts == null) {
      definedProducts = new List<ProductDefinition>();
    } else {
      definedProducts.Clear();
    }
    activeProducts = 0;
    for (int i = 0; i < arr.Length; i++) {
      ProductDefinition newProduct = new ProductDefinition(arr[i].Obj);
      if (fakedStore) {
        newProduct.FillAsFakeLocals (newProduct.productId);
      }
      definedProducts.Add (newProduct);
      if (newProduct.active) {
        activeProducts++;
      }
    }
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log ("Has " + definedProducts.Count + " products from config");
    }
  }

  /// <summary>
  /// Linear search that returns the first match, or null with an error log. HandleProductBought
  /// stops at once when it gets null.
  /// </summary>
  public ProductDefinition FindProduct (string productId) {
    for (int i = 0; i < definedProducts.Count; i++) {
      ProductDefinition pd = definedProducts [i];
      if (pd.productId == productId) {
        return pd;
      }
    }
    Debug.LogError ("Cannot find Store product " + productId);
    return null;
  }

  #endregion

  public void Purchase(ProductDefinition product) {
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log ("Purchasing " + product.productId);
    }
    if (Processing() || CannotShop()) {
      return; // ignored, can never actually happen
    }
    // State and activePurchase are set before the store call so the later HandleProductBought
    // treats this product as the foreground one.
    state = State.purchasing;
    activePurchase = product;
    if (fakedStore) {
      // The faked store starts the coroutine at once with a FakeTransaction.
      StartCoroutine (HandleProductBought (new FakeTransaction (product.productId), product));
    } else {
      // The result comes back through purchaseSucceededEvent and
      // purchaseCompleteAwaitingVerificationEvent, which meet in StartBought, or through
      // purchaseFailedEvent.
      DoPurchase (product);
    }
  }

  /// Coroutines do not return values, so we asked for a callback
  public void VerifyDone(UniTransaction transaction, string replyCode) {
    // A reply for any transaction other than the one in flight is stored as wrongReply, which
    // makes the waiting coroutine fail its purchase.
    if (transaction.TransactionId () == verifiedTransactionId) {
      verifyResultCode = replyCode;
    } else {
      Debug.LogWarning ("Got unexpected verify to transaction " + transaction.TransactionId () + ", ignored");
      verifyResultCode = wrongReply;
    }
    // Clearing the id releases the next coroutine held at the Busy wait to start its own
    // verification.
    verifiedTransactionId = null;
  }

  /// <summary>
  /// Grants one purchase. It runs both for the player's own buy and for pending ones from
  /// TryToConsumeNext, and inBg tells them apart.
  /// </summary>
  IEnumerator HandleProductBought (UniTransaction transaction, ProductDefinition pd) {

    NanoPlayerData pdata = NanoMainLoop.instance.pdata;
    NanoMeta meta = NanoMeta.instance;

    if (pd == null) {
      // no product was found
      yield break;
    }

    // Ids in usedTransactionIds were granted and finished before; skipping them avoids a double
    // grant when the store reports them again.
    if (usedTransactionIds.Contains (transaction.TransactionId ())) { //next time entire app restarted
      if (NanoMeta.debugLogging || DEBUG_IAPS) {
        Debug.Log ("[STORE] already totally handled");
      }
      yield break;
    }

    // Waits until initial data is loaded, no save is pending and setup is over, so preValue below
    // reads settled values.
    while (meta.LoadingInitialData() || pdata.shouldSerialize || Initializing()) {
      yield return null;
    }

    // A pending purchase started with activePurchase null is treated as background, and then state
    // is never changed for it.
    bool inBg = activePurchase != pd;
    int preValue = 0;
    int amount = 0;

    // preValue and amount let the check after saving confirm the grant: buying 100 tokens while
    // holding 250 must leave exactly 350.
    if (pd.productType == ProductType.tokens) {
      preValue = pdata.tokens;
      amount = pd.tokens;
    } else if (pd.productType == ProductType.daily) {
      preValue = NanoPart.PartCount (NanoPart.Core.daily_tokens);
      amount = pd.dailyTokenChests;
    }

    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log ("[store] ...want to buy " + amount + " of " + pd.productType + " --- in bg? " + inBg);
    }

    // Outside debug mode the faked store grants nothing and ends as failedPurchase further down.
    if (fakedStore && !meta.debugMode) {
      amount = 0; // no buying aw fake :)
    }

    if (!inBg) {
      state = State.verifying;
    }

    // Waits until meta is idle and any other transaction's verification has ended.
    while (meta.Busy() || !string.IsNullOrEmpty(verifiedTransactionId)) {
      yield return null;
    }

    if (fakedStore) {
      if (NanoMeta.debugLogging || DEBUG_IAPS) {
        Debug.Log ("[store] --- faked store, no verifying for now");
      }
      verifyResultCode = okReply;
    } else {
      // Setting the id before the call lets VerifyDone match the reply, and clearing the code
      // makes the loop below wait for it.
      verifiedTransactionId = transaction.TransactionId ();
      verifyResultCode = null;
      meta.VerifyIAP (transaction, pd, VerifyDone);
      while (string.IsNullOrEmpty(verifyResultCode)) {
        yield return null;
      }
    }

    // Any reply other than ok or reused leaves the transaction unfinished and only logs it.
    if (verifyResultCode != okReply) {
      if (!inBg) {
        state = State.failedPurchase;
      }
      if (verifyResultCode == reusedReply) { // old ones gets thrown at us; just finish without caring
        Debug.LogWarning ("-- finishing reused");
        transaction.FinishTransaction ();
      } else {
        Debug.LogWarning ("Verify result from backend: " + verifyResultCode);
      }
      yield break;
    }

    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log ("[store]...verify ok for '" + transaction.TransactionId () + "', sync save");
    }
    
    if (!inBg) {
      state = State.storing;
      activePurchase = null;
    }
    // The HUD target is set to the count before the grant; ResetTargets runs only once the grant
    // is confirmed.
    NanoMainLoop.instance.metaHud.SetTargetTokens(pdata.tokens);

    if (pd.productType == ProductType.tokens) {
      pdata.BoughtTokens (amount);
    } else if (pd.productType == ProductType.daily) {
      pdata.BoughtDaily (amount);
    }


    // Debug mode waits a fixed 2 seconds instead of waiting for the save.
    if (meta.debugMode) {
      yield return new WaitForSeconds (2f);  //nothing in debug
    } else {
      if (NanoMeta.debugLogging || DEBUG_IAPS) {
        Debug.Log ("[store] waiting for serialization...");
      }
      float start = Time.unscaledTime;
      int t = 1;
      // Polls the save flag each frame and logs about once per elapsed second through t. After 30
      // seconds of unscaled time, which ignores timeScale, it reloads the game and leaves the
      // transaction unfinished.
      while (pdata.shouldSerialize) {
        if (Time.unscaledTime > start + 30f) {
          Debug.LogError ("[store] Bailing out from saving tries!");
          if (!inBg) {
            state = State.failedPurchase;
          }
          NanoMainLoop.instance.ReloadNormalGame(true); // show mask for more time
          yield break;
        }
        yield return null;
        if (Time.unscaledTime > start + t) {
          if (NanoMeta.debugLogging || DEBUG_IAPS) {
            Debug.Log ("[store] ...still waiting");
          }
          t++;
        }
      }
    }

    // Compares the saved value with the value before plus the amount. On a mismatch the
    // transaction stays unfinished and the game reloads.
    bool mismatch = false;
    if (pd.productType == ProductType.tokens) {
      mismatch = preValue + amount != pdata.tokens;
    } else if (pd.productType == ProductType.daily) {
      mismatch = preValue + amount != NanoPart.PartCount(NanoPart.Core.daily_tokens);
    }

    if (mismatch) {
      if (!inBg) {
        state = State.failedPurchase;
      }
      Debug.LogError ("[store] Purchase storing failed! Not marked as finished...");
      NanoMainLoop.instance.ReloadNormalGame (true);
      yield break;
    }

    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log ("[store] no mismatch");
    }
    NanoMainLoop.instance.metaHud.ResetTargets (); 

    // A faked purchase outside debug mode shows as failed and is not tracked.
    if (fakedStore && !meta.debugMode) {
      if (!inBg) {
        state = State.failedPurchase;
      }
    } else {
      if (!inBg) {
        state = State.donePurchase;
      }
      AnalyticsHub.TrackPurchase (pd);
    }

    // The id goes into both lists before FinishTransaction. If the consume does not complete, the
    // next inventory query finds the id in consumedTransactionIds and finishes it without granting
    // again.
    if (!fakedStore) {
      if (NanoMeta.debugLogging || DEBUG_IAPS) {
        Debug.Log ("[store] all done, finish transaction " + transaction.TransactionId());
      }
      consumedTransactionIds.Add (transaction.TransactionId());
      usedTransactionIds.Add (transaction.TransactionId());
      transaction.FinishTransaction ();
    }

    // Last store step, in case more to consume:
    TryToConsumeNext ();

  }

  /// UI has been shown for this so we can allow more purchases
  public void DismissFinalState() {
    // Only the two final states can be dismissed, and doing so reopens Purchase.
    if (WaitingDismiss ()) {
      state = State.ready;
    }
  }

  #region Used in default state: i'm alone in the store flow

  /// <summary>
  /// The lists must exist before any purchase or Deserialize call reaches them.
  /// </summary>
  void Start () {
    instance = this;
    fakedStore = true;
    consumedTransactionIds = new List<string> ();
    usedTransactionIds = new List<string>();
  }


  /// <summary>
  /// In the editor DoInit returns early, so the state jumps to ready; on a device it becomes ready
  /// only after the inventory query.
  /// </summary>
  public void GameReadyForStore() {
    DoInit ();
    if (fakedStore) {
      state = State.ready; // override for in editor to work always
    }
  }

  #endregion

  /// <summary>
  /// Runs after FillFromGoogleProduct, so the only definitions it turns off are those the store did
  /// not return.
  /// </summary>
  void CheckHasAll () {
    for (int i = 0; i < definedProducts.Count; i++) {
      ProductDefinition pd = definedProducts [i];
      if (!pd.HasSource ()) { // no match on purchased products from google, guard
        pd.active = false;
        Debug.LogWarning ("Product " + pd.productId + " not received from AppStore/Google, but in our server");
      }
    }
  }

  #region Used in main flow, straight to drawer
  /// <summary>
  /// The key is written only for a non-empty list, so DeserializeConsumed then finds no key and
  /// leaves the list empty.
  /// </summary>
  public void SerializeConsumed(JSONObject obj, string key) {
    if (consumedTransactionIds.Count > 0) {
      JSONArray received = new JSONArray();
      for (int i = 0; i < consumedTransactionIds.Count; i++) {
        received.Add(consumedTransactionIds[i]);
      }
      obj.Add(key, received);
    }
  }

  /// <summary>
  /// Replaces the contents; a missing key leaves the list empty.
  /// </summary>
  public void DeserializeConsumed(JSONObject obj, string key) {
    consumedTransactionIds.Clear();
    if (obj.ContainsKey(key)) {
      JSONArray arr = obj.GetArray (key);
      for (int i = 0; i < arr.Length; i++) {
        consumedTransactionIds.Add (arr[i].Str);
      }
    }
  }

  public void SerializeUsed(JSONObject obj, string key) {
    if (usedTransactionIds.Count > 0) {
      JSONArray received = new JSONArray();
      for (int i = 0; i < usedTransactionIds.Count; i++) {
        received.Add(usedTransactionIds[i]);
      }
      obj.Add(key, received);
    }
  }

  /// <summary>
  /// Same as DeserializeConsumed; SerializeUsed likewise omits the key for an empty list.
  /// </summary>
  public void DeserializeUsed(JSONObject obj, string key) {
    usedTransactionIds.Clear();
    if (obj.ContainsKey(key)) {
      JSONArray arr = obj.GetArray (key);
      for (int i = 0; i < arr.Length; i++) {
        usedTransactionIds.Add (arr[i].Str);
      }
    }
  }
  #endregion

  #region Google IAB Helpers
  /// <summary>
  /// Uses the SKU from the Google data filled into the product, so the product must have been
  /// matched by the inventory query.
  /// </summary>
  void DoPurchase (ProductDefinition product) {
    Prime31.GoogleIAB.purchaseProduct (product.googleSkuInfo.productId);
  }

  /// <summary>
  /// Can be called again after a failure. Handlers are registered only while the state is still
  /// notReady, so later calls just retry the step that failed.
  /// </summary>
  void DoInit() {
    // The queue is created even in the editor, so TryToConsumeNext always has a list.
    purchaseQueue = new List<Prime31.GooglePurchase> ();
    if (Application.isEditor) {
      return; // Override faked dev env - do not want to deal with checking for anything in the editor
    }
    fakedStore = false;
    if (state != State.notReady) {
      DoInitStep();
      return; // already had errors checking google in one run
    }
    Prime31.GoogleIAB.enableLogging (DEBUG_IAPS);
    Prime31.GoogleIAB.setAutoVerifySignatures(true);

    Prime31.GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
    Prime31.GoogleIABManager.billingNotSupportedEvent += billingNotSupportEvent;
    Prime31.GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
    Prime31.GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
    Prime31.GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
    Prime31.GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
    Prime31.GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
    Prime31.GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
    Prime31.GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;


    DoInitStep();
  }

  /// <summary>
  /// If billing had already been confirmed, it resumes at loading products; otherwise it starts
  /// init again.
  /// </summary>
  void DoInitStep() {
    if (state == State.loadProducts) {
      LoadProductsFromGoogle ();
    } else {
      state = State.initializing;
      Prime31.GoogleIAB.init(googlePublicAppKey);
    }
  }

  void LoadProductsFromGoogle() {
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log (".. [STORE] load product from google..");
    }
    // Queries every backend id, whether active or not.
    string[] skus = new string[definedProducts.Count];
    for (int i = 0; i < definedProducts.Count; i++) {
      skus [i] = definedProducts [i].productId;
    }
    Prime31.GoogleIAB.queryInventory(skus);
  }


  #region Google store listener methods

  void billingSupportedEvent() {
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log (".. [STORE] billingSupported - state " + state);
    }
    // Ignored unless an init is under way.
    if (state == State.initializing) { // came from that init
      state = State.loadProducts;
      LoadProductsFromGoogle(); // Fetches the validated products
    }
      
  }

  void billingNotSupportEvent(string ret) {
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log (".. [STORE] billing NOT supported: " + ret);
    }
    // A later DoInit call starts from init again.
    state = State.cannotUse;
  }

  void queryInventorySucceededEvent(List<Prime31.GooglePurchase> purchases, List<Prime31.GoogleSkuInfo> skuInfos) {
  
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log ("[STORE] queryInventorySucceededEvent. total products received: " + skuInfos.Count);
    }
    // Counts only SKUs matched to a definition; CheckHasAll then turns off the definitions left
    // unmatched.
    activeProducts = 0;

    foreach (Prime31.GoogleSkuInfo skui in skuInfos) {
      ProductDefinition pd = FindProduct (skui.productId);
      if (pd == null) {
        Debug.LogWarning ("Got odd (ignored) product " + skui.ToString ());
      } else {

        if (NanoMeta.debugLogging || DEBUG_IAPS) {
          Debug.Log ("Got and added: " + skui.ToString ());
        }
        pd.FillFromGoogleProduct (skui);
        activeProducts++;
      }
    }
    CheckHasAll ();

    purchaseQueue = purchases;
    // With nothing owned left on the device, no recorded consumed id can come back, so the list is
    // dropped.
    if (purchaseQueue.Count == 0) {
      consumedTransactionIds.Clear();
    }
    state = State.ready;
    TryToConsumeNext (); // in case something is in line
  }

  /// <summary>
  /// Takes one queued purchase per call. Entries not in the Purchased state are skipped by
  /// recursion, already granted ones are finished directly, and the rest start HandleProductBought,
  /// which calls this again when it completes.
  /// </summary>
  void TryToConsumeNext () {
    if (purchaseQueue.Count > 0) {
      Debug.Log(" [store] Has " + purchaseQueue.Count + " products waiting to be consumed");
      Prime31.GooglePurchase purchase = purchaseQueue[0];
      purchaseQueue.RemoveAt (0);
      if (purchase.purchaseState == Prime31.GooglePurchase.GooglePurchaseState.Purchased) {
        UniTransaction ut = new UniTransaction(purchase);
        if (consumedTransactionIds.Contains (ut.TransactionId ())) { // already handled, like if app was shut down during player flow
          if (NanoMeta.debugLogging || DEBUG_IAPS) {
            Debug.Log ("  [store] product " + ut.ProductId() + " has already been given to player, not just consumed; consume now");
          }
          ut.FinishTransaction ();
        } else {
          // Nulling activePurchase marks the purchase as background so the player's UI state is
          // left untouched.
          activePurchase = null;
          StartCoroutine (HandleProductBought (ut, FindProduct (ut.ProductId ())));
        }
      } else {
        if (NanoMeta.debugLogging || DEBUG_IAPS) {
          Debug.Log ("  [store] product " + purchase.productId + " state is " + purchase.purchaseState + ", ignored");
        }
        TryToConsumeNext (); //skip it
      }
    }
  }

  /// <summary>
  /// Setup ends here without products; CannotShop then blocks purchases.
  /// </summary>
  void queryInventoryFailedEvent(string error) {
    state = State.cannotPurchase;
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log ("[STORE] queryInventoryFailedEvent: " + error);
    }
  }

  /// <summary>
  /// If the matching purchaseSucceededEvent came first, handling starts now.
  /// </summary>
  void purchaseCompleteAwaitingVerificationEvent (string s1, string s2) {
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log (".. [STORE] got purchaseAwaitingVerification");
    }
    justToVerifyPurchaseJson = s1;
    justToVerifyReceipt = s2;
    if (justPurchased != null && justPurchased.purchase.originalJson == justToVerifyPurchaseJson) {
      if (NanoMeta.debugLogging || DEBUG_IAPS) {
        Debug.Log (" .. [store]  just got verify is same as latest purchase");
      }
      StartBought ();
    }

  }

  // THIS ONE IS THE DOWNLOAD: CALLED ON INIT WITH EXISTING PURCHASES ALSO
  void purchaseSucceededEvent(Prime31.GooglePurchase purchase) {
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log ("[STORE] purchaseSucceededEvent: " + purchase.productId);
    }

    // Kept until the matching verification event arrives, unless that event came first.
    justPurchased = new UniTransaction(purchase);
    if (justToVerifyPurchaseJson == purchase.originalJson) {
      if (NanoMeta.debugLogging || DEBUG_IAPS) {
        Debug.Log (" .. [store]  just got purchase has same JSON as previous verified");
      }
      StartBought ();
    }
  }

  /// <summary>
  /// Attaches the stored receipt, then clears the pairing so the next pair of events starts fresh.
  /// </summary>
  void StartBought () { // can get the two first or with latter first
    justPurchased.receipt = justToVerifyReceipt;
    StartCoroutine (HandleProductBought (justPurchased, FindProduct (justPurchased.ProductId ()))); // to session properly
    justToVerifyPurchaseJson = string.Empty;
    justPurchased = null;
  }


  /// <summary>
  /// Stays in failedPurchase until the UI calls DismissFinalState.
  /// </summary>
  void purchaseFailedEvent(string error, int code) {
    state = State.failedPurchase;
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log ("[STORE] purchaseFailedEvent: " + error + " code " + code);
    }
  }

  void consumePurchaseSucceededEvent(Prime31.GooglePurchase purchase) {
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log ("[STORE] consumePurchaseSucceededEvent: " + purchase.productId);
    }
    consumedTransactionIds.Remove(purchase.orderId); // not needed anymore - however, not too harmful either (since it si dup check gets all...)
  }


  /// <summary>
  /// The id stays in consumedTransactionIds, so a later inventory query finishes the transaction
  /// again without granting.
  /// </summary>
  void consumePurchaseFailedEvent(string error) {
    if (NanoMeta.debugLogging || DEBUG_IAPS) {
      Debug.Log ("[STORE] consumePurchaseFailedEvent: " + error);
    }
  }

  #endregion

  #endregion
}
