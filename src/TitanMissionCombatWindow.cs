/*
 * Runs the shooting screen on which the player picks mission rewards from a loot chest. Activate
 * builds a new chest and ends the mission, while ActivateForOld resumes the stored chest.
 * ExtraShow clears the UI, lists the chest's special items, and starts loading a planet scene. The
 * loaded scene hands its root to MapLoaded. CameraIntroAnimationDone then lays invisible buttons
 * over the targets. AttackAt spends a shot and fires, and TargetHit picks the chest item at that
 * index and shows it. shotsLeft and attacked are the shared per-session state; tokens buy three
 * more shots at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TitanMissionCombatWindow : PanelWindow
{
    public Text shotsLeftLabel;
    public Text shotsTokenCostLabel;
    public GameObject loadingContainer;
    public GameObject backgroundContainer;
    public NanoButton moreShotsButton;
    public NanoButton doneButton;
    public RectTransform rewardsAndButtonsContainer;

    public TitanMissionShot shotPrefab;
    public TitanMissionReward rewardPrefab;
    public GameObject targetBuildingPrefab;

    public Collection rewardIconCollection;

    public HiddenButton hiddenButtomPrefab;

    public Text nanoPasteLabel;

    /// <summary>
    /// The reward-tier icons of the chest's special items, searched by TargetHit to mark one as
    /// received.
    /// </summary>
    List<RewardTierIcon> specialStuffLeft;
    ChestItem[] specialItems;

    int shotsLeft;

    TitanMissionMapRoot root;

    LootChest lootChest;

    /// <summary>
    /// Indexed by target position. It is true once the target has been shot, or if the chest does
    /// not allow picking it.
    /// </summary>
    bool[] attacked;

    public static TitanMissionCombatWindow instance;

    public override void Prepare()
    {
        instance = this;
        specialStuffLeft = new List<RewardTierIcon>();
        attacked = new bool[LootChest.CHEST_SIZE];
        base.Prepare();
    }

    public void Activate(TitanMission mission)
    {
        lootChest = LootChest.GetNewChest(mission, master.pdata);
        mission.End(master.pdata);
        master.popups.Show(PopupId.titanMissionCombat, false);
    }

    public void ActivateForOld()
    {
        lootChest = LootChest.GetOld();
        master.popups.Show(PopupId.titanMissionCombat, false);
    }


    protected override void ExtraShow()
    {
        // The current map is hidden and invalidated, because a mission scene is about to replace
        // it.
        NanoMainLoop.instance.map.Show(false);  // clean what remains
        NanoMainLoop.instance.map.InvalidateLoadedMap();
        shotsTokenCostLabel.text = ExtraShotsCost().ToString();
        // Reward popups and target buttons left from a previous session are destroyed.
        foreach( Transform t in rewardsAndButtonsContainer.transform )
        {
            Destroy(t.gameObject);
        }
        loadingContainer.SetActive(true);
        backgroundContainer.SetActive(true);
        shotsLeftLabel.text = string.Empty;
        LootChest.SpecialItem[] specials = lootChest.SpecialItemsInChest();
        rewardIconCollection.Clear(true);
        specialStuffLeft.Clear();
        // Cleared so that only unlocks caused by picks in this session trigger the unlock popup.
        master.pdata.justUnlockedBot = null;
        for( int i = 0; i < specials.Length; i++ )
        {
            RewardTierIcon icon = rewardIconCollection.GetNewObject<RewardTierIcon>();
            specialStuffLeft.Add(icon);
            icon.InitAsChestItem(specials[i].item, lootChest.level);
            // A resumed chest may already have its specials picked, so those icons start out
            // marked as received.
            if( specials[i].picked )
                icon.RewardReceived();
        }
        // Kept hidden until MapLoaded, behind the loading container.
        rewardIconCollection.gameObject.SetActive(false);
        StartCoroutine(LoadMapLevel());
    }

    IEnumerator LoadMapLevel()
    {
        yield return new WaitForSeconds(0.2f);
        string scene = "mission-mars";
        // Planet numbers 0 to 8 choose a scene. Any other number keeps the default set above.
        int planetNo = lootChest.planetNo;
        if( planetNo == 0 )
            scene = "mission-alphacentauri";
        else if( planetNo == 1 )
            scene = "mission-mars";
        else if( planetNo == 2 )
            scene = "mission-alphacentauri";
        else if( planetNo == 3 )
            scene = "mission-mars";
        else if( planetNo == 4 )
            scene = "mission-snowworld";
        else if( planetNo == 5 )
            scene = "mission-crystalworld";
        else if( planetNo == 6 )
            scene = "mission-alphacentauri";
        else if( planetNo == 7 )
            scene = "mission-snowworld";
        else if( planetNo == 8 )
            scene = "mission-crystalworld";
        Application.LoadLevel(scene);
    }

    public void MapLoaded(TitanMissionMapRoot root)
    {
        this.root = root;
        loadingContainer.SetActive(false);
        backgroundContainer.SetActive(false);
        rewardIconCollection.gameObject.SetActive(true);
        // A resumed chest starts with only the picks it has left.
        SetShotsLeft(lootChest.PicksLeft());
        UpdateButtons();
        // get rid of any given
        for( int i = 0; i < root.positions.Length; i++ )
        {
            foreach( Transform t in root.positions[i].transform )
            {
                Destroy(t.gameObject);
            }
        }
        // Each position gets a fresh target building. Positions the chest no longer allows are
        // hidden and pre-marked as attacked, so AttackAt ignores them.
        for( int i = 0; i < root.positions.Length; i++ )
        {
            PUtils.CleanInstantiate(targetBuildingPrefab, root.positions[i].transform, true);
            bool canAttack = lootChest.CanPick(i);
            root.positions[i].SetActive(canAttack);
            attacked[i] = !canAttack;
        }
    }

    public void CameraIntroAnimationDone()
    {
        // The buttons are placed only after the intro, so their positions come from the camera's
        // final view. Each button calls AttackAt with its own position index.
        for( int i = 0; i < root.positions.Length; i++ )
        {
            HiddenButton button = PUtils.CleanInstantiate<HiddenButton>(hiddenButtomPrefab,
                rewardsAndButtonsContainer.transform, false);
            button.Init(AttackAt, i);
            button.gameObject.GetComponent<RectTransform>().anchoredPosition = WorldPosToUI(root.positions[i].transform.position);
        }
    }

    public void AttackAt(int index)
    {
        if( !lootChest.CanPick(index) || attacked[index] )
            return;

        // With no shots left, tapping a target offers to buy more instead of firing.
        if( shotsLeft <= 0 )
        {
            MoreShotsClicked();
            return;
        }
        root.ShakeCameraForShot();

        // The shot is counted and the target locked before the projectile spawns, so repeated taps
        // cannot fire twice at one target.
        SetShotsLeft(shotsLeft - 1);
        attacked[index] = true;

        TitanMissionShot shot = PUtils.CleanInstantiate<TitanMissionShot>(shotPrefab, transform.parent, false);
        shot.Init(root.positions[index], index, true);
    }

    public void TargetHit(int index)
    {
        root.positions[index].SetActive(false);
        root.ShakeCameraForHit();
        TitanMissionReward reward = PUtils.CleanInstantiate<TitanMissionReward>(rewardPrefab,
            rewardsAndButtonsContainer.transform, false);
        RectTransform rt = reward.gameObject.GetComponent<RectTransform>();
        // Rewards are placed using the icon camera, while target buttons use the rendering camera.
        rt.anchoredPosition = WorldPosToUI(root.positions[index].transform.position, false);
        ChestItem pick = lootChest.Pick(index, master.pdata);
        reward.Init(pick);
        // Any special item equal to the picked one gets its icon marked as received.
        RewardTierIcon special = specialStuffLeft.Find((RewardTierIcon item) =>
        {
            return item.chestItem.Equals(pick);
        });
        if( special != null )
            special.RewardReceived();
        master.nanoAudio.Play(master.nanoAudio.fx.baseDies, NanoAudio.ChannelType.Fx);
        StartCoroutine(WaitAndUpdateButtons(pick));
    }

    IEnumerator WaitAndUpdateButtons(ChestItem chestItem)
    {
        // After one second at most one follow-up is shown, in this priority: a newly unlocked bot,
        // then gear that fits an elite, then a player-level catch-up.
        yield return new WaitForSeconds(1.0f);
        if( master.pdata.justUnlockedBot != null )
        {
            master.popups.Pop(PopupId.genericConfirmPopup);
            TitanUnlockedPopup.Activate(master.pdata.justUnlockedBot);
            HeroInventory.instance.ShowHero(master.pdata.justUnlockedBot, true);
            master.pdata.justUnlockedBot = null;
        }
        else if( NanoPart.IsGear(chestItem.partNo) && NanoBotModel.CanFitPartInAnElite(chestItem.partNo) )
        {
            master.popups.Pop(PopupId.genericConfirmPopup);
            TitanUnlockedPopup.Activate(chestItem.partNo);
        }
        else if( master.pdata.NeedPlayerLevelCatchup() )
        {
            PlayerLevelPopup.Activate(null);
        }
        UpdateButtons();
    }

    void UpdateButtons()
    {
        // More shots can be bought only when out of shots and the chest can still add picks. Done
        // becomes available once the shots are used up.
        moreShotsButton.SetEnabled(shotsLeft <= 0 && lootChest.PicksToAdd() > 0);
        doneButton.SetEnabled(shotsLeft <= 0);
        shotsTokenCostLabel.text = ExtraShotsCost().ToString();
    }

    Vector2 WorldPosToUI(Vector3 worldPosition, bool perspective = true)
    {
        Camera camera = perspective ? root.renderingCamera : root.iconPositionCamera;
        Vector2 anchoredPosition;
        Vector3 showPos = camera.WorldToScreenPoint(worldPosition);
        // A null camera converts the point for a screen-space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rewardsAndButtonsContainer, 
            showPos, null, out anchoredPosition);
        return anchoredPosition;
    }

    int ExtraShotsCost()
    {
        // The price depends on the chest level and on how many picks can still be added.
        return Config.MetaBalance.TokenCostOfExtraMissionShots(lootChest.level, lootChest.PicksToAdd());
    }

    public void GetMoreShots()
    {
        NanoMainLoop master = NanoMainLoop.instance;
        if( !master.popups.IsActive(PopupId.titanMissionCombat) )
            return;
        int tokenCost = ExtraShotsCost();
        if( master.pdata.UseTokens(tokenCost, AnalyticsHub.SINK_MORE_SHOTS) )
        {
            // The chest's pick limit and the local shot count both rise by 3, so the two stay in
            // step.
            lootChest.maxPicks += 3;
            SetShotsLeft(shotsLeft + 3);
            Punch(shotsLeftLabel.gameObject);
            UpdateButtons();
        }
        else
        {
            master.popups.Show(PopupId.outOfTokens, true);
        }
    }

    void Punch(GameObject go)
    {
        // Any running tween is stopped and the scale reset, so repeated punches do not compound.
        iTween.Stop(go);
        go.transform.localScale = Vector3.one;
        iTween.PunchScale(go, Vector3.one * 1.8f, 0.8f);
    }

    public void ExitClicked()
    {
        int gearLevel = 0;
        // otherGearIndex is one-based, and 0 means the chest holds no other gear. Its gear level
        // is sent with the reward analytics.
        if( lootChest.otherGearIndex > 0 )
        {
            gearLevel = NanoPart.GearLevel(lootChest.contents[lootChest.otherGearIndex - 1].partNo);
        }
        AnalyticsHub.TrackMissionRewards(lootChest, gearLevel);
        // The chest is closed and the save flagged before returning to the missions list and
        // destroying the map.
        lootChest.Close();
        master.pdata.shouldSerialize = true;
        master.popups.Show(PopupId.titanMissions);
        Destroy(root.gameObject);
    }

    public void MoreShotsClicked()
    {
        if( lootChest.PicksToAdd() > 0 )
        {
            int tokenCost = ExtraShotsCost();
            ConfirmGenericPopup.instance.Activate(LS.Get("w.titanmissionscombat.title.more_shots_confirmation"),
                LS.Get("w.titanmissionscombat.text.more_shots"), GetMoreShots, tokenCost);
        }
    }

    void SetShotsLeft(int val)
    {
        shotsLeft = val;
        shotsLeftLabel.text = val.ToString();
    }

}
