/*
 * Renders one shop merchandise entry and handles taps on it. Init picks the content by merchandise
 * type (part, bot piece, hack or video ad) and sets the sold-out, cost, discount and alert
 * indicators. For a video-ad item with stock left, it subscribes to the ad SDK's static callbacks
 * and requests a rewarded video. The callbacks share rewardedVideoAd and the two request flags,
 * and they toggle the loading and unavailable overlays. Clicked works only while the shop popup is
 * open: it starts the loaded ad or opens the purchase summary. An ad that closes with
 * "CLOSE_FINISHED" marks the item bought and refreshes the shop window.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using FyberPlugin;

public class MerchantItem : MonoBehaviour {
	// Set by inspector
    public Text titleLabel;
    public Text costLabel;
    public GameObject videoAdCost;
    public GameObject freeItemCost;
    public GameObject discountIndicator;
    public Text discountLabel;
    public GameObject tokenCostIndicator;
    public GameObject cashCostIndicator;
    public GameObject soldOutOverlay;
    public GameObject partContainer;
    public Collection partIconCollection;
    public GameObject hackOrBotContainer;
    public SmallItemImage hackOrBotImage;
    public GameObject videoAdLoadingContainer;
    public GameObject videoAdUnavailableContainer;
    public GameObject redAlert;
    Merchandise merchandise;
    Ad rewardedVideoAd;
    bool fyberInitialized;
    bool fyberRequestingAd;

    void InitAsPart() {
    	// Item name
		if (merchandise.count > 1 && merchandise.id != 1) { // hardcoded token exception
			titleLabel.text = LS.Format("w.shop.text.pack_of_X", NanoPart.Name(merchandise.id));
		} else {
			titleLabel.text = NanoPart.Name(merchandise.id);
		}
		// Part item
    	PartIcon icon = partIconCollection.Create<PartIcon>()[0];
        icon.Init(merchandise.id, false, merchandise.count, false, 2, 1);
    }
    
    public void Init(Merchandise merchandise) {
		// The tween setup and the reset to unit scale run before the null check, so even a hidden
		// item starts at normal size.
		iTween.Init(gameObject);
		transform.localScale = Vector3.one;

        // Sanity
        if (merchandise == null) {
            // A null merchandise hides the whole item and returns before any label or indicator is
            // touched.
            gameObject.SetActive(false);
            return;
        }

        this.merchandise = merchandise;
		// The overlay appears only when left is exactly zero.
		soldOutOverlay.SetActive(merchandise.left == 0);

        // Parts
    	if (merchandise.itype == Merchandise.Type.part) {
    		InitAsPart();
    	} else if (merchandise.itype == Merchandise.Type.botPiece) {
    		// Robot pice
            NanoBotModel model = NanoBotModel.Find((NanoBotModel.Type)merchandise.id);
    		titleLabel.text = LS.Get("w.shop.text.titan_piece");
            hackOrBotImage.InitAsBot(model, Color.white, true, false);
		} else if (merchandise.itype == Merchandise.Type.hack) {
			// Hack item. Shown earlier when game prep for battle starts ATM.
    	} else if (merchandise.itype == Merchandise.Type.videoAd) {
    		// Video-ad rewards are drawn as parts, which is why the part container is shown for
    		// this type below.
    		InitAsPart();
    		// Ads are requested only while stock remains, so a sold-out video item never
    		// subscribes or asks for an ad.
    		if (merchandise.left > 0) {
    			InitFyber();
    		}
    	} else {
            titleLabel.text = "?";
        }

		// Prices and labels
        costLabel.gameObject.SetActive(merchandise.itype != Merchandise.Type.videoAd && merchandise.cost > 0);
        videoAdCost.SetActive(merchandise.itype == Merchandise.Type.videoAd);
        freeItemCost.SetActive(merchandise.itype != Merchandise.Type.videoAd && merchandise.cost == 0);
        discountIndicator.SetActive(merchandise.discountPercent > 0);
        if (merchandise.discountPercent > 0) {
        	discountLabel.text = string.Format("-{0}%", merchandise.discountPercent);
        }
        // The text is set even when the label is hidden.
        costLabel.text = merchandise.cost.ToString();
		// Exactly one of the cash and token indicators is active, chosen by costAsTokens.
		cashCostIndicator.SetActive(!merchandise.costAsTokens);
		tokenCostIndicator.SetActive(merchandise.costAsTokens);

		// Show wanted things only
        partContainer.SetActive(merchandise.itype == Merchandise.Type.part || merchandise.itype == Merchandise.Type.videoAd);
        hackOrBotContainer.SetActive(merchandise.itype == Merchandise.Type.botPiece || merchandise.itype == Merchandise.Type.hack);
        videoAdUnavailableContainer.SetActive(false);
        // The loading overlay stays up until OnAdAvailable or OnAdNotAvailable hides it.
        videoAdLoadingContainer.SetActive(merchandise.itype == Merchandise.Type.videoAd && merchandise.left > 0);

        // Red alert
        redAlert.SetActive(merchandise.left != 0 && merchandise.IsTickets());
    }

    public void Clicked() {
    	// Taps are ignored unless the shop popup is the active one.
    	if (!NanoMainLoop.instance.popups.IsActive(PopupId.shop)) {
    		return;
    	}
        if (merchandise.left > 0) {
        	if (merchandise.itype == Merchandise.Type.videoAd) {
        		// The ad is started once and the reference is dropped, so repeated taps do nothing
        		// until OnAdAvailable supplies another ad.
        		if (rewardedVideoAd != null) {
	                rewardedVideoAd.Start();
	                rewardedVideoAd = null;
	            }
        	} else {
	            // Every non-video type goes through the summary popup, which receives this item's
	            // game object.
	            SummaryPopup.instance.ActivateForBuying(merchandise, gameObject);
        	}
        }
    }

    //Fyber and FyberPlugin
	void InitFyber()
	{
        //NOTE: The SDK events are static, so we have to make sure they aren't subscribed multiple times!
        if (!fyberInitialized)
        {
    		FyberCallback.AdAvailable += OnAdAvailable;
    		FyberCallback.AdStarted += OnAdStarted;
    		FyberCallback.AdFinished += OnAdFinished;
    		FyberCallback.VirtualCurrencySuccess += OnCurrencyResponse;
    		FyberCallback.VirtualCurrencyError += OnCurrencyErrorResponse;
    		FyberCallback.AdNotAvailable += OnAdNotAvailable;
    		FyberCallback.RequestFail += OnRequestFail;
            fyberInitialized = true;
        }

        // This flag stops overlapping requests. It is cleared by OnAdAvailable, OnAdNotAvailable
        // and OnRequestFail.
        if (!fyberRequestingAd)
        {
	    	fyberRequestingAd = true;
	        RewardedVideoRequester.Create()
	                              .NotifyUserOnCompletion(true)
	                              .Request();
	    }
		if (NanoMeta.debugLogging) {
	        Debug.Log("Fyber: Requesting offers...");
		}
	}
	
	void OnAdAvailable(Ad ad)
	{
		if (NanoMeta.debugLogging) {
	        Debug.Log("Fyber offer available: " + ad.PlacementId);
	    }
        // Clicked uses this stored ad, and hiding the loading overlay makes the item look ready.
        rewardedVideoAd = ad;
        fyberRequestingAd = false;
        EnableVideoAd();
	}
	
	void OnAdStarted(Ad ad)
	{
        // Once playback starts, the ad reference is dropped so it cannot be started again.
        rewardedVideoAd = null;
	}
	
	void OnAdFinished(AdResult result)
	{
		if (NanoMeta.debugLogging) {
	        Debug.Log("Rewarded video closed with result: "+result.Status+ "and message: "+result.Message);
		}
		// Only "CLOSE_FINISHED" grants the item. "ERROR" is logged as an error, and any other
		// message is only logged when debug logging is on.
		if (result.Message == "CLOSE_FINISHED") {
			VideoAdWatched();
		} else if (result.Message == "ERROR") {
			Debug.LogError("Fyber video playback interrupt or error");
		}
	}
	
	void OnAdNotAvailable(AdFormat adFormat)
	{
		if (NanoMeta.debugLogging) {
	        Debug.Log("Fyber offer not available");
		}
        rewardedVideoAd = null;
        fyberRequestingAd = false;
        SetVideoUnavailable();
	}
	
	void OnRequestFail(RequestError error)
	{
        fyberRequestingAd = false;
	    Debug.LogWarning("Fyber OnRequestError: " + error.Description);
	}
	
	/// <summary>
	/// Both currency callbacks only log; the item is granted in VideoAdWatched, not here.
	/// </summary>
	public void OnCurrencyResponse(VirtualCurrencyResponse response) {
		if (NanoMeta.debugLogging) {
	        Debug.Log("Fyber OnCurrencyResponse: reward=" + response.DeltaOfCoins);
	    }
	}

	public void OnCurrencyErrorResponse(VirtualCurrencyErrorResponse error) {
		if (NanoMeta.debugLogging) {
	        Debug.LogWarning("Fyber error: OnCurrencyErrorResponse " + error.Message);
	    }
	}
	
    void EnableVideoAd() {
		videoAdLoadingContainer.SetActive(false);
    }

    void SetVideoUnavailable() {
		videoAdLoadingContainer.SetActive(false);
		videoAdUnavailableContainer.SetActive(true);
    }
    
    /// <summary>
    /// The orientation is set to landscape and then back to portrait before the item is granted.
    /// </summary>
    void VideoAdWatched() {
    	// Refresh orientation. Seems to help what the view won't be rotated wrong after this.
    	Screen.orientation = ScreenOrientation.LandscapeLeft;
    	Screen.orientation = ScreenOrientation.Portrait;

    	// The stock check means a finish callback that arrives after the stock ran out grants
    	// nothing.
    	if (merchandise.left > 0) {
	        merchandise.Bought();
	    	ShopWindow.instance.Refresh();
	    }
    }
}
