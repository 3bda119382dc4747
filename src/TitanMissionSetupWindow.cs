/*
 * Drives the setup screen for one titan mission: Activate stores the mission and shows the screen,
 * and each show rebuilds a draggable list of leveled elite bots, marking those whose role matches
 * the mission's bonus role. Dropping a bot onto a slot assigns it to the mission, and dragging a
 * slot's bot away clears that slot. After each such change the slot icons, the grayed-out list
 * entries and the power display are refreshed together. Starting spends the mission's cash cost,
 * or opens the out-of-cash popup when the player cannot pay.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitanMissionSetupWindow : PanelWindow {

    public static TitanMissionSetupWindow instance;

    public Collection selectedCollection;
    public Collection heroesCollection;
    public ScrollRect heroesScrollRect;
    public InventoryIcon[] heroIcons;

    public SmallItemImage bonusRoleImage;
    public Text timeCost;
    public Text powerRequirement;
    public Text currentPower;
    public Text metalCost;

    public NanoButton startButton;

    public Collection rewardIconCollection;

    /// <summary>
    /// Slot icons taken from selectedCollection, indexed in step with mission.heroes, since
    /// UpdateSelectedIcons reads mission.heroes[i] for each slot.
    /// </summary>
    private InventoryIcon[] selectedIcons;

    private TitanMission mission;
    /// <summary>
    /// Limits the unlock analytics event to one report per window instance while no titan mission
    /// has finished.
    /// </summary>
    private bool progressReported = false;

    public PlanetGraphics planets;

    public override void Prepare() {
        instance = this;
        selectedIcons = selectedCollection.GetCollection<InventoryIcon>();
        iTween.Init(bonusRoleImage.gameObject);
        base.Prepare();
    }

    public override void BackButtonClicked() {
        // Leaving without starting clears all heroes picked for this mission before the save flag
        // is set.
        mission.ClearAllHeroes();
        master.meta.lazySave = true;

        base.BackButtonClicked();
    }

    protected override void ExtraShow() {
        if (master.pdata.titanMissionsFinished == 0 && !progressReported) {
            AnalyticsHub.TrackUnlockEvent(AnalyticsHub.UNLOCK_TYPE_PROGRESS, "mission_setup_screen", 0);
            progressReported = true;
        }

        returnPopupId = PopupId.titanMissions;
        bonusRoleImage.transform.localScale = Vector3.one;

        // Rebuilt on every show so the list reflects current bot levels and this mission's bonus
        // role.
        heroesCollection.Clear();

        foreach (NanoBotModel model in NanoBotModel.models) {
            // Only elite bots with a level above zero are offered; the last argument marks bots
            // whose role earns the mission bonus.
            if (model.Elite() && model.level > 0) {
                InventoryIcon icon = heroesCollection.GetNewObject<InventoryIcon>();
                icon.InitAsBot(model, false, model.heroRole == mission.bonusRole);
                icon.MakeDraggable(heroesScrollRect);
            }
        }

        // Cached for UpdateIconsGrayedOut, which walks it after every slot change.
        heroIcons = heroesCollection.GetCollection<InventoryIcon>();

        planets.Init(mission.PlanetNo());

        timeCost.text = PUtils.CooldownToString(mission.duration, false, true);
        powerRequirement.text = mission.powerRequirement.ToString();
        currentPower.text = mission.GetCurrentPower().ToString();
        metalCost.text = mission.cost.ToString();
        bonusRoleImage.InitAsHeroRole(mission.bonusRole);

        RewardTierIcon missionReward = rewardIconCollection.GetFirstObject<RewardTierIcon>();
        missionReward.InitAsMissionReward(mission);

        UpdateCurrentPowerVisuals();

        UpdateSelectedIcons();

        UpdateIconsGrayedOut();
    }

    private void UpdateSelectedIcons() {
        for (int i = 0; i < selectedIcons.Length; i++) {
            // Empty slots (NanoBotModel.none) show a placeholder that cannot be dragged; filled
            // slots can be dragged out and report their index to SelectedIconDraggedAway.
            if (mission.heroes[i] == NanoBotModel.none) {
                selectedIcons[i].InitAsBotSlot(false, true);
                selectedIcons[i].MakeUndraggable();
            } else {
                selectedIcons[i].InitAsBot(mission.heroes[i], false, mission.heroes[i].heroRole == mission.bonusRole);
                selectedIcons[i].MakeDraggable(null, i, SelectedIconDraggedAway);
            }
            // Every slot, empty or filled, accepts drops, so dropping onto a filled slot passes
            // that index to IconDropped and SetHero for it.
            selectedIcons[i].MakeDroppable(i, IconDropped);
        }
    }

    /// <summary>
    /// Called with the slot index when a filled slot's icon is dragged away.
    /// </summary>
    public void SelectedIconDraggedAway(int index) {
        mission.ClearHero(index);
        UpdateSelectedIcons();
        UpdateIconsGrayedOut();
        UpdateCurrentPowerVisuals();
    }

    public void IconDropped(int index, NanoBotModel hero) {
        // A bot that TitanMission.IsHeroInUse reports as in use is rejected without changing or
        // refreshing anything.
        if (TitanMission.IsHeroInUse(hero)) {
            return;
        }

        mission.SetHero(index, hero);

        // Dropping a bonus-role bot plays a punch on the bonus role image.
        if (hero.heroRole == mission.bonusRole) {
            PUtils.PunchGO(bonusRoleImage.gameObject, 1.5f);
        }

        UpdateSelectedIcons();
        UpdateIconsGrayedOut();
        UpdateCurrentPowerVisuals();
    }


    private void UpdateIconsGrayedOut() {
        for (int i = 0; i < heroIcons.Length; i++) {
            NanoBotModel model = heroIcons[i].item;
            heroIcons[i].SetGrayedOut(TitanMission.IsHeroInUse(model));
        }
    }

    private void UpdateCurrentPowerVisuals() {
        int power = mission.GetCurrentPower();
        currentPower.text = power.ToString();

        // Meeting the requirement exactly is enough: power 120 against a requirement of 120 shows
        // the good color and highlights Start.
        if (power >= mission.powerRequirement) {
            currentPower.color = NanoMainLoop.instance.styles.goodAmountText;
            startButton.SetHighlighted(true);
        } else {
            currentPower.color = NanoMainLoop.instance.styles.badAmountText;
            startButton.SetHighlighted(false);
        }
    }


    public void StartClicked() {
        // Ignores clicks unless this screen is the active popup; this also applies when
        // StartClicked runs as the retry callback handed to OutOfCashPopup.
        if (!master.popups.IsActive(PopupId.titanMissionSetup)) {
            return;
        }

        int now = master.meta.ServerTimeNow();
        // A server time of 0 abandons the start with no message.
        if (now == 0) {
            return;
        }

        // Power is checked before any cash is touched.
        if (mission.GetCurrentPower() < mission.powerRequirement) {
            GenericPopup.instance.Activate(LS.Get("w.titanmissions.title.cantstart"), LS.Get("w.titanmissions.text.cantstart"));
            return;
        }

        int cost = mission.cost;
        // On success the mission starts with the server time and the player's cash after payment,
        // and the mission list is shown.
        if (master.pdata.UseCash(cost)) {
            mission.Start(now, master.pdata.cash);
            AnalyticsHub.TrackCashUse(AnalyticsHub.SINK_START_MISSION, cost, master.pdata.usedTokensForCash);
            master.pdata.shouldSerialize = true;
            NanoMainLoop.instance.popups.Show(PopupId.titanMissions, false);
        } else {
            // For example a cost of 500 with 320 cash leaves 180 missing, which is priced in
            // tokens by the limited player level; StartClicked is passed along so the start can be
            // retried.
            int cashMissing = cost - master.pdata.cash;
            OutOfCashPopup.instance.Activate(cashMissing, Config.MetaBalance.TokenCostOfMissingCash(cashMissing, master.pdata.LimitedPlayerLevel()), AnalyticsHub.SINK_MISSING_CASH_MISSION, StartClicked);
        }
    }


    /// <summary>
    /// The mission must be set here before the popup shows, because ExtraShow and every handler
    /// read it.
    /// </summary>
    public void Activate(TitanMission mission) {
        this.mission = mission;
        NanoMainLoop.instance.popups.Show(PopupId.titanMissionSetup, false);
    }
}
