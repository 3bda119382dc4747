/*
 * Shows one detail popup for either a bot model or a part, in one of four modes: info, recycle,
 * equip or purchase. Each public Activate method first calls SetType to choose the visible control
 * group, then sets the zoom origin. It then fills the content through FillAsBotModel or
 * FillAsPart, both of which show the popup. shownModel and partNo record what is displayed; they
 * are handed to the equip caller and used by recycling. merchandise holds the offer being bought,
 * and hasRecycled tells a later close to refresh the part inventory.
 */
using UnityEngine;
using UnityEngine.UI;

public class SummaryPopup: PanelWindow
{
    public Text titleLabel;

    public GameObject partInfoContainer;
    public Collection partCollection;
    public Text descriptionLabel;
    public GameObject partLongInfoContainer;
    public Text partLongInfoLabel;

    public GameObject botInfoContainer;
    public ItemStats botStats;
    public Collection skillInventoryIconCollection;
    public Text botDescriptionLabel;

    public GameObject youHaveInfo;
    public Text youHaveCountLabel;

    public GameObject equipControls;
    public EquipChoiceList equipChoices;

    public GameObject purchaseControls;
    public Text purchaseCostLabel;
    public GameObject purchaseTokenCostIndicator;
    public GameObject purchaseCashCostIndicator;
    public NanoButton purchaseButton;
    public Text purchaseButtonLabel;

    public GameObject recycleControls;
    public NanoButton recycleButton;
    public Text recycleValueLabel;

    public GameObject hintControls;

    /// <summary>
    /// Selects the active control group. In info and recycle modes a tap anywhere closes the popup;
    /// in the other two modes only the buttons act.
    /// </summary>
    enum PopupType
    {
        info,
        recycle,
        equip,
        purchase
    }
    PopupType popupType;

    /// <summary>
    /// Set only by the two equip activations, and called back by EquipClicked.
    /// </summary>
    PickItemPopup equipCallback;
    NanoBotModel shownModel;
    Merchandise merchandise;
    /// <summary>
    /// Created from the collection on the first part display and reused afterwards.
    /// </summary>
    PartIcon partIcon;
    int partNo;
    int recycleValue;
    /// <summary>
    /// Assigned only when a gear part is shown, from the equip choices' result. RecycleClicked
    /// reads it to decide whether to ask for confirmation.
    /// </summary>
    bool shouldConfirmRecycle;

    /// <summary>
    /// Set once at least one piece has been recycled, so that closing from recycle mode refreshes
    /// the part inventory.
    /// </summary>
    bool hasRecycled;

    public static SummaryPopup instance;
    
    public override void Prepare()
    {
        instance = this;
        base.Prepare();
    }

    void FillAsBotModel(NanoBotModel item, int shownLevel, bool isEnemy, bool asPiece = false, bool withSkills = false, 
        Building linkedBuilding = null)
    {
        partInfoContainer.SetActive(false);
        equipChoices.gameObject.SetActive(false);
        recycleControls.SetActive(false);
        botInfoContainer.SetActive(true);
        // partNo is cleared, so an equip from this view reports the model with part 0.
        shownModel = item;
        partNo = 0;
        botStats.gameObject.SetActive(true);
        botStats.Init(item, isEnemy);
        // A linked building means the model is being shown as an enemy base, which gets a fixed
        // title in place of the model's name.
        if( linkedBuilding == null )
            titleLabel.text = LS.ToMyUpper(item.LongName(isEnemy));
        else
            titleLabel.text = LS.ToMyUpper(LS.Get("w.summary.title.enemy_base"));
        descriptionLabel.text = string.Empty;

        // Level 0 is the not-yet-owned view. It shows collected pieces against pieces needed, with
        // no skill icons.
        if( shownLevel == 0 )
        {
            youHaveCountLabel.text = LS.ToMyUpper(LS.Format("w.shop.text.have_X_pieces", 
                new object[] { item.pieces, item.piecesNeeded }));
            youHaveInfo.SetActive(true);
            youHaveCountLabel.color = master.styles.neutralAmountText;
            skillInventoryIconCollection.gameObject.SetActive(false);
            botDescriptionLabel.text = item.LongInfo();
        }
        else
        {
            youHaveInfo.SetActive(false);

            //works because only upgradable types are shown with skills
            int skillCount = 0;
            // For elite bots the count is the slots for which HasSkill is true. For a non-elite
            // enemy tied to a building, each of three conditions adds one. For example, enemyLevel
            // 2 with a non-zero spawnSpeed in a building that is not toughEnemy gives 2.
            if( withSkills )
            {
                if( item.Elite() )
                {
                    for( int i = 0; i < NanoBotModel.SKILLS; i++ )
                    {
                        if( item.HasSkill(isEnemy, i) )
                            skillCount++;
                    }
                }
                else if( isEnemy && linkedBuilding != null )
                {
                    if( item.enemyLevel > 1 )
                        skillCount++;
                    if( linkedBuilding.buildingType == Building.MainType.toughEnemy )
                        skillCount++;
                    if( linkedBuilding.spawnSpeed != 0 )
                        skillCount++;
                }

                botDescriptionLabel.text = string.Empty;
            }

            skillInventoryIconCollection.gameObject.SetActive(skillCount > 0);
            if( skillCount > 0 )
            {
                // Icons are filled only on the elite path, using the same HasSkill test as the
                // count, so offset never exceeds the number created. The slot index is passed
                // along, together with whether it is slot 0.
                InventoryIcon[] icons = skillInventoryIconCollection.Create<InventoryIcon>(skillCount);
                int offset = 0;
                if( item.Elite() )
                {
                    for( int i = 0; i < NanoBotModel.SKILLS; i++ )
                    {
                        if( item.HasSkill(isEnemy, i) )
                            icons[offset++].Init(item, isEnemy, i == 0, false, i);
                    }
                }
                botDescriptionLabel.text = string.Empty;
            }
            else
            {
                // Without skill icons, the bot's long info takes the description space.
                botDescriptionLabel.text = item.LongInfo();
            }
        }
        
        master.popups.Show(PopupId.summary, true);
    }

    /// <summary>
    /// Gear shows its equip bonus and equip choices. Hacks show only their long description. Any
    /// other part shows both a description and its long info.
    /// </summary>
    void FillAsPart(int nanoPartId, int count)
    {
        botInfoContainer.SetActive(false);
        partInfoContainer.SetActive(true);
        shownModel = null;
        skillInventoryIconCollection.gameObject.SetActive(false);
        titleLabel.text = LS.ToMyUpper(NanoPart.Name(nanoPartId));
        if( partIcon == null )
            partIcon = partCollection.Create<PartIcon>(1)[0];
        if( NanoPart.IsGear(nanoPartId) )
        {
            descriptionLabel.gameObject.SetActive(true);
            descriptionLabel.text = NanoPart.EquipBonusName(nanoPartId);
            partLongInfoContainer.SetActive(false);
            // equipChoices.Init both fills the choices and decides whether recycling this gear
            // needs confirmation.
            shouldConfirmRecycle = equipChoices.Init(nanoPartId);
            equipChoices.gameObject.SetActive(true);
        }
        else if( NanoPart.IsHack(nanoPartId) )
        {
            descriptionLabel.gameObject.SetActive(false);
            partLongInfoContainer.SetActive(true);
            partLongInfoLabel.text = NanoPart.Description(nanoPartId);
            equipChoices.gameObject.SetActive(false);
        }
        else
        {
            descriptionLabel.gameObject.SetActive(true);
            descriptionLabel.text = NanoPart.Description(nanoPartId);
            partLongInfoContainer.SetActive(true);
            partLongInfoLabel.text = NanoPart.LongInfo(nanoPartId);
            equipChoices.gameObject.SetActive(false);
        }
        partCollection.gameObject.SetActive(true);
        youHaveInfo.SetActive(nanoPartId != 1);
        partNo = nanoPartId;
        partIcon.Init(partNo, false, count);
        youHaveCountLabel.text = NanoPart.PartCount(partNo).ToString();
        // The ticket count turns red when no more tickets can be bought.
        youHaveCountLabel.color = nanoPartId == (int)NanoPart.Core.farm_ticket && !master.pdata.CanBuyMoreTickets()
            ? master.styles.badAmountText : master.styles.neutralAmountText;
        // The recycle value is recomputed for every part display, even when the recycle controls
        // are hidden.
        RefreshRecycle();
        master.popups.Show(PopupId.summary, true);
    }

    void RefreshRecycle()
    {
        recycleValue = Config.MetaBalance.MetalFromRecycle(partNo);
        recycleValueLabel.text = recycleValue.ToString();
    }

    void SetType(PopupType ptype)
    {
        popupType = ptype;
        // The currency header appears only in the two modes that spend or award currency.
        showMetaHeader = ptype == PopupType.purchase || ptype == PopupType.recycle;
        hintControls.SetActive(popupType == PopupType.info);
        equipControls.SetActive(popupType == PopupType.equip);
        purchaseControls.SetActive(popupType == PopupType.purchase);
        recycleControls.SetActive(popupType == PopupType.recycle);
    }

    public void ActivateForModel(NanoBotModel model, int shownLevel, bool isEnemy, bool withSkills, 
        Building linkedBuilding = null, GameObject pointed = null)
    {
        SetType(PopupType.info);
        SetZoomInOrigin(pointed);
        FillAsBotModel(model, shownLevel, isEnemy, false, withSkills, linkedBuilding);
    }

    public void ActivateAsRecyclable(int partNo, GameObject pointed)
    {
        SetType(PopupType.recycle);
        SetZoomInOrigin(pointed);
        // A count of 0 is passed to the icon, while the youHave label still shows the real
        // inventory count.
        FillAsPart(partNo, 0);
        // Reset after filling, so each recycle session starts with no pending inventory refresh.
        hasRecycled = false;
    }

    public void ActivateForChooseHero(PickItemPopup caller, NanoBotModel model, GameObject pointed = null)
    {
        SetType(PopupType.equip);
        SetZoomInOrigin(pointed);
        equipCallback = caller;
        // The model's own level is passed as shownLevel, so a level-0 hero gets the pieces view,
        // and skills are requested.
        FillAsBotModel(model, model.level, false, false, true);
    }

    public void ActivateForChooseHack(PickItemPopup caller, int partNo, GameObject pointed = null)
    {
        SetType(PopupType.equip);
        SetZoomInOrigin(pointed);
        equipCallback = caller;
        FillAsPart(partNo, NanoPart.PartCount(partNo));
    }

    public void ActivateForGear(int partNo, GameObject pointed = null)
    {
        SetType(PopupType.info);
        SetZoomInOrigin(pointed);
        FillAsPart(partNo, NanoPart.PartCount(partNo));
    }

    public void ActivateForBuying(Merchandise merchandise, GameObject pointed = null)
    {
        SetType(PopupType.purchase);
        SetZoomInOrigin(pointed);
        this.merchandise = merchandise;

        purchaseCostLabel.text = merchandise.cost.ToString();
        purchaseCashCostIndicator.SetActive(!merchandise.costAsTokens);
        purchaseTokenCostIndicator.SetActive(merchandise.costAsTokens);
        // Ticket offers stay unhighlighted once no more tickets can be bought. Every other offer
        // is highlighted.
        purchaseButton.SetHighlighted(!merchandise.IsTickets() || master.pdata.CanBuyMoreTickets());
        // An offer with cost 0 is labelled as a free claim rather than a purchase.
        purchaseButtonLabel.text = LS.ToMyUpper(merchandise.cost == 0 ? LS.Get("ui.button.get_now")
            : LS.Get("w.summary.button.purchase"));
        if( merchandise.itype == Merchandise.Type.part )
        {
            FillAsPart(merchandise.id, merchandise.count);
        }
        else if( merchandise.itype == Merchandise.Type.botPiece )
        {
            // Bot pieces are shown with shownLevel 0 so that the collected-pieces count appears.
            FillAsBotModel(NanoBotModel.Find((NanoBotModel.Type) merchandise.id), 0, false, true);
        }
        else
        {
            // For any other type nothing is filled and the summary popup is not shown, although
            // the purchase controls have already been set up.
            Debug.LogError("Odd merchandise!");
        }
    }

    public void TappedAnywhere()
    {
        if( popupType == PopupType.info )
        {
            CloseMeClick();
        }
        if( popupType == PopupType.recycle )
        {
            // Recycling changed the inventory, so the part list is refreshed before closing.
            if( hasRecycled )
                PartInventoryPopup.instance.Refresh();
            CloseMeClick();
        }
    }

    public void EquipClicked()
    {
        if( master.popups.IsActive(PopupId.summary) )
            master.popups.Pop(PopupId.none); // close gracefully
        equipCallback.SelectionConfirmed(shownModel, partNo);
    }

    public void CancelClicked()
    {
        CloseMeClick();
    }

    public void PurchaseClicked()
    {
        if( !master.popups.IsActive(PopupId.summary) )
            return;
        // Purchases go ahead only while this popup is active, an offer is held, stock remains, and
        // the ticket cap is not reached.
        bool doPurchase = false;
        if( merchandise == null )
            return;
        if( merchandise.left < 1 )
            return;
        if( merchandise.IsTickets() && !master.pdata.CanBuyMoreTickets() )
        {
            CannotBeDoneGenericPopup.instance.Activate(LS.Get("w.shop.title.cannot_buy_ai"), 
                LS.Get("w.shop.text.cannot_buy_ai"));
            return;
        }

        if( merchandise.costAsTokens )
        {
            doPurchase = master.pdata.UseTokens(merchandise.cost, AnalyticsHub.SINK_SHOP);
            if( !doPurchase )
                master.popups.Show(PopupId.outOfTokens, true);
        }
        else
        {
            // For example, a cost of 500 against 320 cash leaves 180 missing. The out-of-cash
            // popup then offers to cover the 180 for tokens, priced by the max bot level, and
            // retries PurchaseClicked.
            int missingCash = merchandise.cost - master.pdata.cash;
            if( missingCash > 0 )
            {
                OutOfCashPopup.instance.Activate(missingCash,
                    Config.MetaBalance.TokenCostOfMissingCash(missingCash, master.pdata.MaxBotLevel()),
                    AnalyticsHub.SINK_MISSING_CASH_TRADER, PurchaseClicked);
            }
            else
            {
                master.pdata.UseCash(merchandise.cost);
                doPurchase = true;
            }
        }
        if( doPurchase )
        {
            // Bought records the purchase and returns the id used for cash analytics.
            string idForAnalytics = merchandise.Bought();
            if( !merchandise.costAsTokens ) // check done by analytics hub
                AnalyticsHub.TrackCashUse(idForAnalytics, merchandise.cost, master.pdata.usedTokensForCash);
            ShopWindow.instance.Refresh();
            CloseMeClick();
            // Buying bot pieces can complete a bot. In that case the unlock popup and the hero
            // view are shown, and the flag is cleared so the unlock is announced only once.
            if( merchandise.itype == Merchandise.Type.botPiece && master.pdata.justUnlockedBot != null )
            {
                TitanUnlockedPopup.Activate(master.pdata.justUnlockedBot);
                HeroInventory.instance.ShowHero(master.pdata.justUnlockedBot, true);
                master.pdata.justUnlockedBot = null;
            }
            // Clearing the offer makes any later click return early at the null check.
            merchandise = null;
        }
    }

    public void RecycleClicked()
    {
        if( !master.popups.IsActive(PopupId.summary) )
            return;
        int inventoryCount = NanoPart.PartCount(partNo);
        if( inventoryCount > 0 )
        {
            // Confirmation is asked only when the equip choices flagged this gear. Other parts are
            // recycled at once.
            if( shouldConfirmRecycle )
                ConfirmGenericPopup.instance.Activate(LS.Get("info.part.title.really_recycle"),
                    LS.Format("info.part.text.really_recycle", new object[] { recycleValue }), ReallyRecycle);
            else
                ReallyRecycle();
        }
    }

    public void ReallyRecycle()
    {
        // The count is checked again because this can run later, from the confirmation popup.
        int inventoryCount = NanoPart.PartCount(partNo);
        if( inventoryCount > 0 )
        {
            AnalyticsHub.TrackRecycle(NanoPart.GearLevel(partNo), shouldConfirmRecycle, inventoryCount);
            NanoPart.UsePart(partNo, 1);
            master.pdata.AwardCash(Config.MetaBalance.MetalFromRecycle(partNo), AnalyticsHub.GAIN_RECYCLE);
            // Marks the meta data for a deferred save rather than saving at once.
            NanoMainLoop.instance.meta.lazySave = true;
            hasRecycled = true;
            // The last piece was just recycled, so the popup closes through the recycle path,
            // which also refreshes the inventory.
            if( inventoryCount == 1 )
            {
                TappedAnywhere();
            }
            else
            {
                youHaveCountLabel.text = NanoPart.PartCount(partNo).ToString();
                // Some pieces remain, so the count and recycle value are refreshed and the popup
                // stays open.
                RefreshRecycle();
            }
        }
    }
  
}
