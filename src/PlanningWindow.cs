/*
 * Pre-attack planning screen: shows the loadout of heroes and hack, the map or PvP opponent,
 * expected rewards and a minimap drawn by the in-game camera into a RenderTexture, and starts the
 * attack, a farm run or a PvP skip. FullRefresh redraws the panels through Refresh and, when the
 * map is loaded, wires the minimap and enemy lists in MapLoaded; otherwise the loading overlay
 * stays until MapRootLoaded calls MapLoaded. Static helpers read and write returnPopupId on the
 * single instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlanningWindow : PanelWindow
{
	public static PlanningWindow instance;

    public NanoButton deployButton;
    public NanoButton deployMultiplayerButton;
    public GameObject autorunControls;
    public NanoButton autorunButton;
    public Text autorunCountLabel;
    public GameObject multiplayerContent;
    public Collection opponentLevelCollection;
    public Text opponentTrophyCount;
    public Text multiplayerMetalRewardCount;
    public NanoButton skipButton;
    public Text skipCostLabel;
    public Text multiplayerEnergyCostLabel;
    
    public Text mapName;
	public Text playerName;

	public Collection dropPartCollection;
	public GameObject dropContainer;
	public GameObject warpShardTable;
	public Text warpRewardByStars;

	public Text energyCostLabel;

	public Collection mapNodeCollection;
	public Collection enemyBotsCollection;
	public Collection botsAndBoostsCollection;
	public Collection hackCollection;
	public Collection buildingIcons;

	public RawImage miniMap;
	public PlanetGraphics planetGraphics;

	public GameObject loadingMapOverlay;
    public GameObject processingOverlay;

	public PlanningArenaRewards arenaRewards;

	public DifficultyIndicator difficultyIndicator;

    public static readonly int miniMapGridSize = 8;

    /// <summary>
    /// Copied from the map in Refresh and read by DeployClicked for the warp hero check.
    /// </summary>
    bool warp;
    NewMapNode mapNode;
	Camera mapCam;

	readonly float miniMapScale = 0.529f; // half of 1.058

	public override void Prepare()
	{
		instance = this;
		// The map node and the minimap texture are set up once, before any show.
		mapNode = mapNodeCollection.GetFirstObject<NewMapNode>();
		InitMiniMap();
		base.Prepare();
	}

	protected override void ExtraShow()
	{
        // Planning music replaces the menu ambience; BackButtonClicked fades the ambience back in.
        master.nanoAudio.Stop(master.nanoAudio.music.menuAmbient, NanoAudio.ChannelType.Music);
        master.nanoAudio.Play(master.nanoAudio.music.planning, NanoAudio.ChannelType.Music);

        FullRefresh();
	}

	protected override void ExtraUpdate()
	{
        processingOverlay.SetActive(master.ShouldWaitBackend() || !master.map.MapLoaded());
	}

	public override void BackButtonClicked()
	{
        master.map.TurnOff();

        master.nanoAudio.FadeInMusic(master.nanoAudio.music.menuAmbient);
        base.BackButtonClicked();
	}

	public void FullRefresh() {
		showTotalStars = !master.pdata.InTutorial() && master.map.TotalStarsMatter();
		// Enemy icons and difficulty are cleared so the previous map's data is not shown while
		// loading; MapLoaded fills them again.
		enemyBotsCollection.Clear(false);
		difficultyIndicator.gameObject.SetActive(false);
		Refresh();

		if(master.map.MapLoaded()) {
			MapLoaded();
		} else {
			loadingMapOverlay.SetActive(true);
			miniMap.gameObject.SetActive(false);
		}
	}

	public void Refresh() {
		InventoryIcon[] boostIcons = botsAndBoostsCollection.GetCollection<InventoryIcon>();
		NanoBotModel[] heroes = master.pdata.activeItems.HeroesAsArray();
		for(int i = 0; i < boostIcons.Length; i++) {
			// Slots past the number of models the player may use get the first flag set, empty
			// slots get it clear, and filled slots show their hero with the warp state.
			if (i >= master.pdata.MaxBotModelsInUse()) {
                boostIcons[i].InitAsBotSlot(true, false);
            } else if (heroes[i] == NanoBotModel.none) {
                boostIcons[i].InitAsBotSlot(false, false);
            } else {
                boostIcons[i].Init(heroes[i], false, false, master.map.inWarp, 0, 0);
            }
		}

		PartIcon hackIcon = hackCollection.GetFirstObject<PartIcon>();
		int selectedHack = master.pdata.activeItems.hack;
		hackIcon.InitAsHackInPlanningOrPicking(selectedHack, true);


		NanoLevelMap map = master.map.activeMap;
		bool multiplayer = map.IsMultiplayer();

		mapNodeCollection.gameObject.SetActive(!multiplayer);
		
		planetGraphics.Init(map.world.no);
		warp = master.map.inWarp;

		multiplayerContent.SetActive(multiplayer);

		// Drops, the drop list and autorun apply only to single-player maps outside warp.
		bool showDrop = !multiplayer && !warp;
		dropPartCollection.gameObject.SetActive(showDrop);
		dropContainer.SetActive(showDrop);
		autorunControls.SetActive(showDrop);

		energyCostLabel.text = master.map.EnergyNeededToAttack().ToString();
		multiplayerEnergyCostLabel.text = master.map.EnergyNeededToAttack().ToString();

		warpShardTable.SetActive(warp);
		mapName.gameObject.SetActive(!multiplayer);
		if(multiplayer) {
            PlayerDefense opponent = master.map.activeDefense;
            // When testing one's own defense the opponent fields show the player's own alias,
            // trophies and level, and the cash reward is zero.
            bool ownTest = opponent.IsOwn();

			playerName.text = ownTest ? master.meta.playerAlias : opponent.defender.alias;
			opponentTrophyCount.text = (ownTest ? master.pdata.pvpTrophies : opponent.defender.pvpTrophies).ToString();
			opponentLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(ownTest ? master.pdata.PlayerLevel() : opponent.defender.teamLevel);
			int rewardCash = ownTest ? 0 : Config.MetaBalance.CashFromPvpMatch(opponent.Threat(), 1);
            multiplayerMetalRewardCount.text = rewardCash.ToString();
            deployMultiplayerButton.SetHighlighted(true);

            // No skip for an own-defense test or a revenge match; the price depends on PvP rank
            // and how often this defense has been tried.
            skipButton.gameObject.SetActive(!ownTest && !master.map.activeDefense.IsRevenge());
            skipCostLabel.text = Config.Multiplayer.SkipCost(master.pdata.pvpRank, opponent.timesTriedToWin).ToString();

            arenaRewards.Show();
        } else
        {
			mapName.text = LS.ToMyUpper(map.Name());
			mapNode.Init(map, false, null);

			int metalFromDrop = 0;

			int rareDrop = 0;
			if(!warp)
            {
				// Deploy is highlighted only with a complete loadout; in warp it also needs lives
				// left and no pending hero change.
				deployButton.SetHighlighted(!master.pdata.MustSelectToActive());
				metalFromDrop = NanoPart.CommonDrop(map.no);
				rareDrop = NanoPart.RareDrop(map.no);
				int farmTickets = NanoPart.PartCount(NanoPart.Core.farm_ticket);
				autorunButton.SetHighlighted(map.CanFarm() && farmTickets > 0);
				autorunCountLabel.text = farmTickets.ToString();
            } else
            {
                int lives = master.pdata.warpLives;
				deployButton.SetHighlighted(!master.pdata.MustSelectToActive() && lives > 0 && !master.pdata.ShouldChangeActiveWarpHeroes());
				warpRewardByStars.text = Config.MetaBalance.WarpShardsFromWin(master.pdata.warpMapsWonThisTime, 1).ToString();
			}

			int metalOnMapWin = Config.MetaBalance.CashFromMapPlay(map.RewardTier(), 1, false);

			// One icon for the win reward, one for a common drop, and one for a rare drop only
			// when a common drop exists: metal 5 with rare 0 gives 2 icons, metal 0 gives 1
			// whatever the rare value.
			int count = 1;
			if(metalFromDrop > 0) {
				count++;
				if(rareDrop > 0) {
					count++;
				}
			}

			PartIcon[] icons = dropPartCollection.Create<PartIcon>(count, false);

			int i = 0;
			// The first icon always shows part 1 with the map-win cash as its count; drop icons
			// carry no count.
			icons[i++].Init(1, false, metalOnMapWin, false, 1, 1);
			if(metalFromDrop > 0) {
				icons[i++].Init(metalFromDrop, false, 0, false, 1, 1);
				if(rareDrop > 0) {
					icons[i].Init(rareDrop, false, 0, false, 1, 1);
				}
			}
		}
	}

	private void InitMiniMap()
	{
		// height = round(1136 * 0.529) = 601; on a 1920x1080 screen width = round(601 * 1.778) =
		// 1068.
		float screenRatio = (float)Screen.width/(float)Screen.height;
		int height = Mathf.RoundToInt(1136f*miniMapScale);
		int width = Mathf.RoundToInt(height * screenRatio);

		// 16 is the depth buffer's bit count; the image's rect gets the same size as the texture.
		miniMap.texture = new RenderTexture(width, height, 16);
		miniMap.rectTransform.sizeDelta = new Vector2(width, height);
	}

	private void MapLoaded() {
        NanoMainLoop.instance.map.mapRoot.Show(true);
		mapCam = IngameCamera.instance.currentCamera;

		// From here the in-game camera draws into the minimap instead of the screen, until
		// DeployClicked clears targetTexture.
		mapCam.targetTexture = miniMap.texture as RenderTexture;

		buildingIcons.Clear(false);
		for(int i=0; i<master.map.buildings.Length; ++i) {
			buildingIcons.GetNewObject<PlanningBuildingIcon>().Init(master.map.buildings[i]);
		}

		enemyBotsCollection.Clear(false);
		// First is always "NANO TITAN"
		InventoryIcon newHero = enemyBotsCollection.GetNewObject<InventoryIcon>();
		newHero.InitAsBot(NanoBotModel.basicModel, true, false);

		for(int i=0; i<master.map.enemyHeroDeploys.Length; ++i)
		{
			EnemyHeroDeploy enemyHero = master.map.enemyHeroDeploys[i];
			
			// Heroes placed in advance also get a building icon; drop-on-demand heroes appear only
			// in the enemy list.
			if(!enemyHero.dropOnDemand)
			{
				var icon = buildingIcons.GetNewObject<PlanningBuildingIcon>();
				icon.Init(enemyHero);
			}
			
			newHero = enemyBotsCollection.GetNewObject<InventoryIcon>();

			NanoBotModel model = NanoBotModel.Find(enemyHero.botModelType);
			newHero.InitAsBot(model, true, false);
		}

	    PlayerDefense defense = master.map.activeDefense;

		// Difficulty is shown only outside world 0; a PvP defense supplies its own thresholds,
		// otherwise the map does.
		if(master.map.activeMap.world.no > 0) {
		    int greenPow;
		    int redPow;
		    if (defense != null)
		    {
		        greenPow = defense.GreenPowerThreshold();
		        redPow = defense.RedPowerThreshold();
	        }
		    else
		    {
	            NanoLevelMap map = master.map.activeMap;
		        greenPow = map.GreenPowerThreshold();
		        redPow = map.RedPowerThreshold();
		    }

			difficultyIndicator.Init(master.pdata.MaxPowerLevel(), greenPow, redPow);
			difficultyIndicator.gameObject.SetActive(true);
		}
		
		loadingMapOverlay.SetActive(false);
		miniMap.gameObject.SetActive(true);
	}

	/// <summary>
	/// Static route to MapLoaded on the single instance, for when the map finishes loading after
	/// FullRefresh left the loading overlay up.
	/// </summary>
	public static void MapRootLoaded() {
		instance.MapLoaded();
	}

	public static void PrepareForReturn(PopupId returnPage) {
		instance.returnPopupId = returnPage;
	}

	public static bool FindingLoot() {
		// True when planning was given the inventory as its return page.
		return instance.returnPopupId == PopupId.inventory;
	}

	public void DeployClicked() {
		// Clicks count only while the planning popup is active.
		if(!master.popups.IsActive(PopupId.gamePlanning)) {
			return;
		}
		
		// Don't allow setting off again and again
		if(!master.map.InPlanning()) {
			return;
		}

        // PvP maps charge PvP energy and others regular energy; a shortfall opens the matching
        // purchase window and stops here.
        if (master.map.UsePvpEnergy() && master.map.EnergyNeededToAttack() > master.pdata.pvpEnergy)
        {
            master.popups.Show(PopupId.outOfPvpEnergy, true);
            return;
        }
        else if (!(master.map.UsePvpEnergy()) && master.map.EnergyNeededToAttack() > master.pdata.energy)
		{
			master.popups.Show(PopupId.outOfEnergy, true); // Not enough energy, go to the out of energy popup
			return;
		}
		// The remaining checks run in order and only the first failing one is reported; the tank
		// check applies on the last map of world 1 when fewer than two models can be used.
		if(master.pdata.MustSelectToActive()) {
			CannotBeDoneGenericPopup.instance.Activate(LS.Get("w.plan.title.incomplete_loadout"), LS.Get("w.plan.text.incomplete_loadout"));
		} else if (warp && master.pdata.ShouldChangeActiveWarpHeroes()) {
			CannotBeDoneGenericPopup.instance.Activate(LS.Get("w.plan.title.change_titans"), LS.Get("w.plan.text.change_titans"));
		} else if (master.map.activeMap.no == NanoWorld.worlds[1].LastMapNo() && master.pdata.MaxBotModelsInUse()<2) {
			master.trainerOverlay.Activate(TrainerOverlay.Id.tank_needed, false);
		} else {
			// Detaching the camera lets it render to the screen again for the attack.
			mapCam.targetTexture = null;
			master.map.PlanningDone();
		}
	}

    public void FarmClicked()
    {
        NanoLevelMap map = master.map.activeMap;

        // A map that cannot be farmed is reported before tickets are checked; a successful farm
        // costs exactly one ticket.
        if (!map.CanFarm())
        {
			CannotBeDoneGenericPopup.instance.Activate(LS.Get("w.plan.title.cannot_farm"), LS.Get("w.plan.text.cannot_farm_stars"));
        }
        else if (NanoPart.PartCount(NanoPart.Core.farm_ticket) < 1)
        {
			CannotBeDoneGenericPopup.instance.Activate(LS.Get("w.plan.title.cannot_farm"), LS.Get("w.plan.text.cannot_farm_no_tickets"));
        }
        else
        {
            NanoPart.UsePart(NanoPart.Core.farm_ticket, 1);
            master.map.FarmMap();
        }
    }

    public void SkipClicked()
    {
        if (!master.popups.IsActive(PopupId.gamePlanning))
        {
            return;
        }

        int cash = Config.Multiplayer.SkipCost(master.pdata.pvpRank, master.map.activeDefense.timesTriedToWin);
        // A cost of 0 skips for free without touching cash; analytics record only paid skips.
        if (cash == 0 || master.pdata.UseCash(cash))
        {
            processingOverlay.SetActive(true);
            master.pvp.SkipMatch(true);
            if (cash > 0)
            {
                AnalyticsHub.TrackCashUse(AnalyticsHub.SINK_SKIP_TARGET, cash);
            }
       }
        else
        {
            // With a cost of 500 and 320 cash, 180 is missing; the popup sells it for 1 token and
            // calls this method again to retry the payment.
            int missingCash = cash - master.pdata.cash;
            OutOfCashPopup.instance.Activate(missingCash, 1, AnalyticsHub.SINK_MISSING_CASH_SKIP, SkipClicked);
        }
    }
}
