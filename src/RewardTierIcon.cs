/*
 * Shows one reward tier icon as gear, blueprint or jackpot, and on click opens an info tip
 * matching that kind. Mission rewards and chest items both go through the private InitAsGear and
 * InitAsBluePrint helpers. These set rtype before SharedInit so the dark gear or blueprint overlay
 * matches. The chosen rtype and gear level are kept for OnPointerClick.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// RewardTierIcon
[UsedImplicitly]
public class RewardTierIcon : MonoBehaviour, IPointerClickHandler {
    public GameObject jackpotImage;
    public GameObject jackpotGlow;
    public GameObject blueGlow;
    
    public GameObject rewardReceivedAnimation;

    public GameObject blueprintDark;
    public GameObject gearDark;

    public Sprite[] tierBackground;
    public Image backgroundImage;
    
    public Text romanTierLabel;
    
    public ChestItem chestItem;
    
    private enum Type {gear, blueprint, jackpot};
    private Type rtype;
    private int rlevel;

    private void SharedInit() {
        rewardReceivedAnimation.SetActive(false);
        
        // A jackpot counts as not blueprint here, so it shows the gear overlay.
        gearDark.SetActive(rtype != Type.blueprint);
        blueprintDark.SetActive(rtype == Type.blueprint);
    }

    private void InitAsGear(int itemLevel) {
        rtype = Type.gear;
        SharedInit();
        
        // Sprite 0 is used for blueprints, so gear levels clamp to 1..Length-1; with 5 sprites,
        // level 9 uses sprite 4 and level 0 uses sprite 1.
        var index = Mathf.Clamp(itemLevel, 1, tierBackground.Length-1);
        backgroundImage.sprite = tierBackground[index];
        
        romanTierLabel.gameObject.SetActive(true);
        // The label shows the unclamped level, and rlevel keeps it for the click tip.
        romanTierLabel.text = itemLevel.ToRoman();
        rlevel = itemLevel;

        SetAsJackpot(false);
    }

    private void InitAsBluePrint() {
        rtype = Type.blueprint;
        SharedInit();

        backgroundImage.sprite = tierBackground[0];
        
        romanTierLabel.gameObject.SetActive(false);

        SetAsJackpot(false);
    }

    // Init as rewards - rewards displayed in the titan quest.

    public void InitAsMissionReward(TitanMission mission) {
        if (mission.blueprint) {
            InitAsBluePrint();
        }
        else {
           InitAsGear(mission.level);
        }
    }

    // Init as chest - from a premium shop.

    public void InitAsChestItem(ChestItem item, int chestLevel) {
        chestItem = item;
        // Lower and top gear are treated alike, both by the part's gear level.
        if (item.ltype == ChestItem.Type.lowerGear) {
            InitAsGear(NanoPart.GearLevel(item.partNo));
        }
        else if (item.ltype == ChestItem.Type.topGear) {
            InitAsGear(NanoPart.GearLevel(item.partNo));
        }
        else if (item.ltype == ChestItem.Type.blueprint) {
            InitAsBluePrint();
        }
        else {
            // The jackpot path keeps whatever background sprite and tier label an earlier init
            // left.
            rtype = Type.jackpot;
            SetAsJackpot(true);
        }
        
        // Run again so the overlays also match a jackpot, whose branch never calls SharedInit; it
        // also hides the received animation.
        SharedInit();
    }

    public void RewardReceived() {
        rewardReceivedAnimation.SetActive(true);
    }

    private void SetAsJackpot(bool jackpot) {
        jackpotImage.SetActive(jackpot);
        jackpotGlow.SetActive(jackpot);   
        blueGlow.SetActive(!jackpot);      
    }

    public void OnPointerClick(PointerEventData pevent) {
        var master = NanoMainLoop.instance;
        switch (rtype) {
            case Type.jackpot:
                master.infoOverlay.InitForTip(gameObject, LS.Get("info.reward.jackpot"));
                break;
            case Type.blueprint:
                master.infoOverlay.InitForTip(gameObject, LS.Get("info.reward.blueprint"));
                break;
            case Type.gear:
                master.infoOverlay.InitForTip(gameObject, LS.Format("info.reward.gear", rlevel));
                break;
        }
    }
}
