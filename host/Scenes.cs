using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The scene builders: what each scene of the game holds, built as the engine player would load it.
/// Each builds only the objects the scene's scripts need and links the references between them;
/// the engine stand-in fills every other inspector field with a blank placeholder afterwards.
/// </summary>
public static class Scenes
{
	static readonly string[] MissionScenes = { "mission-alphacentauri", "mission-mars", "mission-snowworld", "mission-crystalworld" };

	// The PopupId each window class is shown with (its Show/IsActive calls and its callers').
	// HighscoreWindow is never shown; it gets an id no other window or call uses.
	static readonly Dictionary<string, PopupId> windowIds = new Dictionary<string, PopupId> {
		{ "PausePopup", PopupId.paused }, { "LoseWindow", PopupId.lost }, { "SettingsWindow", PopupId.settings },
		{ "LastChanceWindow", PopupId.lastChance }, { "MotdPopup", PopupId.motd }, { "DailyRewardPopup", PopupId.dailyReward },
		{ "LootWindow", PopupId.loot }, { "OpenChestPopup", PopupId.openChest }, { "Inventory", PopupId.inventory },
		{ "PlayerDetailsPopup", PopupId.playerDetails }, { "MapSelection", PopupId.mapSelection }, { "ShopWindow", PopupId.shop },
		{ "OutOfEnergyWindow", PopupId.outOfEnergy }, { "IntroPopup", PopupId.welcomeToWorld }, { "ConnectingWindow", PopupId.connecting },
		{ "WarpClosedWindow", PopupId.warpClosed }, { "LoadingWindow", PopupId.loading }, { "NewUnlockPopup", PopupId.newUnlock },
		{ "HighscoreWindow", PopupId.seasonEnd }, { "PlanningWindow", PopupId.gamePlanning }, { "MissionWindow", PopupId.achievements },
		{ "SummaryPopup", PopupId.summary }, { "EditAvatarWindow", PopupId.editAvatar }, { "TokenShopPopup", PopupId.outOfTokens },
		{ "OutOfCashPopup", PopupId.outOfCash }, { "CannotBeDoneGenericPopup", PopupId.cannotBeDoneGenericPopup },
		{ "CouponPopup", PopupId.enterCoupon }, { "EnterEmailWindow", PopupId.enterEmail }, { "PickItemPopup", PopupId.pickItem },
		{ "MainMenuWindow", PopupId.mainMenu }, { "SkillsPopup", PopupId.skillsPopup }, { "EquipPopup", PopupId.equipPopup },
		{ "PartInventoryPopup", PopupId.partInventory }, { "WarpEntryScreen", PopupId.warpEntry },
		{ "ConfirmGenericPopup", PopupId.genericConfirmPopup }, { "PremiumShopWindow", PopupId.premiumShop },
		{ "ClickToReconnectPopup", PopupId.clickToReconnectPopup }, { "AllianceWindow", PopupId.alliance },
		{ "GenericPopup", PopupId.genericPopup }, { "MultiplayerWindow", PopupId.pvpArena }, { "DefenseHistoryWindow", PopupId.defenseHistory },
		{ "OutOfPvpEnergyWindow", PopupId.outOfPvpEnergy }, { "PvpSeasonEndPopup", PopupId.pvpSeasonEnd }, { "HelpWindow", PopupId.help },
		{ "TitanMissionsWindow", PopupId.titanMissions }, { "TitanMissionSetupWindow", PopupId.titanMissionSetup },
		{ "TitanMissionEndPopup", PopupId.titanMissionEnd }, { "TitanMissionCombatWindow", PopupId.titanMissionCombat },
		{ "PlayerLevelPopup", PopupId.playerLevel }, { "EditAlliancePopup", PopupId.editAlliance }, { "BuyHackPopup", PopupId.buyHackPopup },
		{ "NewAllianceLevelPopup", PopupId.newAllianceLevelPopup }, { "AllianceHacksClaimPopup", PopupId.allianceHacksClaimed },
		{ "TitanUnlockedPopup", PopupId.titanUnlockedPopup }, { "RateThisAppPopup", PopupId.rateThisAppPopup },
	};

	/// <summary>Registers every scene the game loads by name.</summary>
	public static void RegisterAll()
	{
		EnginePlayer.RegisterScene("nano-boot", BuildBoot);
		EnginePlayer.RegisterScene("nano-main", BuildMain);
		EnginePlayer.RegisterScene("nano-gamemap", BuildGameMap);
		foreach (string name in MissionScenes)
			EnginePlayer.RegisterScene(name, BuildMission);
		// Map scenes are named by the map data from the backend: any other name is a map scene.
		EnginePlayer.RegisterDefaultScene(() => BuildMap());
	}

	/// <summary>Set by the start's --development: the boot scene's NanoMeta is that of a development build.</summary>
	public static bool developmentBuild;

	static void BuildBoot()
	{
		NanoMeta meta = Add<NanoMeta>("NanoMeta", null);
		if (developmentBuild)
			meta.buildMode = NanoMeta.BuildMode.development;
		Add<StoreHub>("StoreHub", meta.transform);
		Add<CloudHub>("CloudHub", meta.transform);
		Add<ReplayHub>("ReplayHub", meta.transform);
		meta.heroVisuals = Add<HeroVisualList>("HeroVisuals", meta.transform);
		RuntimeAnimatorController heroClips = HeroClips();
		// One entry per bot type, each with one promote level per bot level (its users index it by
		// level, clamped), each level with one material per slot; its prefabs blank.
		meta.heroVisuals.heroes = ((NanoBotModel.Type[])Enum.GetValues(typeof(NanoBotModel.Type)))
			.Select(type => new HeroVisualList.Assets {
				type = type,
				evolveLvls = Enumerable.Range(0, Config.MetaBalance.maxBotLevel).Select(level => new HeroVisualList.HeroPromoteLevels {
					model = Resources.Load<GameObject>("heroes/" + type + "/model" + level),
					originalMaterials = Blanks<Material>("heroes/" + type + "/original" + level, 1),
					ingameMaterials = Blanks<Material>("heroes/" + type + "/ingame" + level, 1),
					inventoryMaterials = Blanks<Material>("heroes/" + type + "/inventory" + level, 1),
					extraEffects = new HeroVisualList.ExtraEffects[0],
				}).ToArray(),
				animator = heroClips,
				normalAttack = Attack("heroes/" + type + "/normalAttack", HeroAttack.EffectType.explosion, HeroAttack.Anchor.target),
				specialAttack = Attack("heroes/" + type + "/specialAttack", SpecialEffect(type), SpecialAnchor(type)),
				onDropAttack = Attack("heroes/" + type + "/onDropAttack", SkillEffect(type), HeroAttack.Anchor.source),
				onDeathAttack = Attack("heroes/" + type + "/onDeathAttack", SkillEffect(type), HeroAttack.Anchor.source),
			}).ToArray();
	}

	// A titan's look stands still until an attack trigger plays that attack's clip, whose animation
	// event hands the attack on (HeroVisual.StartNormalAttack and StartSpecialAttack).
	static RuntimeAnimatorController HeroClips()
	{
		return Controller("heroes/animator", Clip("heroes/idle"), Clip("heroes/attack", ("NormalAttackAnimEvent", 0f)),
			Clip("heroes/specialAttack", ("SpecialAttackAnimEvent", 0f)));
	}

	// An animator's controller: its first clip plays when the animator becomes active, a trigger
	// plays the clip of its name.
	static RuntimeAnimatorController Controller(string name, params AnimationClip[] clips)
	{
		RuntimeAnimatorController controller = Resources.Load<RuntimeAnimatorController>(name);
		controller.animationClips = clips;
		return controller;
	}

	// A clip named by the last part of its path, with its events' methods and times (seconds into it).
	static AnimationClip Clip(string path, params (string method, float time)[] events)
	{
		AnimationClip clip = Resources.Load<AnimationClip>(path);
		clip.name = path.Substring(path.LastIndexOf('/') + 1);
		clip.events = events.Select(e => new AnimationEvent { functionName = e.method, time = e.time }).ToArray();
		return clip;
	}

	// An animator added to an object, playing those clips.
	static Animator Animate(GameObject go, string name, params AnimationClip[] clips)
	{
		Animator animator = go.AddComponent<Animator>();
		animator.runtimeAnimatorController = Controller(name, clips);
		return animator;
	}

	// An attack of one event with its effect where it is anchored, of the event's default radius,
	// without particles, laser or sound.
	static HeroAttack Attack(string name, HeroAttack.EffectType effect, HeroAttack.Anchor anchor)
	{
		HeroAttack attack = Resources.Load<HeroAttack>(name);
		attack.events = new[] { new HeroAttack.Event { effect = effect, anchor = anchor, sound = new AudioClip[0] } };
		return attack;
	}

	// Each titan's special, as its skill text (core.skill.<type>.0.desc) tells it: at the titan
	// for those that act on the enemies or bots near it, else at the target.
	static HeroAttack.EffectType SpecialEffect(NanoBotModel.Type type)
	{
		switch (type) {
			case NanoBotModel.Type.killer: case NanoBotModel.Type.tank_b: return HeroAttack.EffectType.explosion;
			case NanoBotModel.Type.tank: return HeroAttack.EffectType.emp;
			case NanoBotModel.Type.harvester: return HeroAttack.EffectType.reanimate;
			case NanoBotModel.Type.killer_b: return HeroAttack.EffectType.slash;
			case NanoBotModel.Type.harvester_b: return HeroAttack.EffectType.barricades;
			case NanoBotModel.Type.killer_c: return HeroAttack.EffectType.rage;
			case NanoBotModel.Type.tank_c: return HeroAttack.EffectType.convert;
		}
		return HeroAttack.EffectType.none;
	}

	static HeroAttack.Anchor SpecialAnchor(NanoBotModel.Type type)
	{
		return type == NanoBotModel.Type.killer || type == NanoBotModel.Type.killer_c ? HeroAttack.Anchor.source : HeroAttack.Anchor.target;
	}

	// The drop and death skills act as the model's skill effect says.
	static HeroAttack.EffectType SkillEffect(NanoBotModel.Type type)
	{
		NanoBotModel model = NanoBotModel.Find(type);
		return model != null ? model.SkillEffectType(0) : HeroAttack.EffectType.none;
	}

	static void BuildMain()
	{
		GameObject root = new GameObject("nano-main");
		NanoMainLoop loop = Add<NanoMainLoop>("NanoMainLoop", root.transform);
		loop.rootForPermanent = root;
		loop.hud = Add<NanoGameHud>("NanoGameHud", root.transform);
		// What NanoGameHud.Show hides outside a battle: its content, holding the scores, the map
		// number and the hero icons.
		loop.hud.content = Add<Transform>("content", loop.hud.transform).gameObject;
		loop.hud.gameStats = Add<GameStats>("GameStats", loop.hud.content.transform);
		loop.hud.mapNoLabel = Add<UnityEngine.UI.Text>("mapNoLabel", loop.hud.content.transform);
		// Two heroes, an attack and a boost icon each; three stars.
		loop.hud.botIconsCollection = Enumerable.Range(0, 4).Select(i => BotIcons("botIcons" + i, loop.hud.content.transform)).ToArray();
		loop.hud.targetingIconCollection = BotIcons("targetingIcon", loop.hud.transform);
		// The 3-2-1 before a battle (hidden until the battle shows it) and the building icon prefab.
		loop.hud.countdownLabel = Add<CountdownLabel>("countdownLabel", loop.hud.transform).gameObject;
		loop.hud.countdownLabel.SetActive(false);
		loop.hud.buildingIconPrefab = Resources.Load<BuildingIcon>("nano-main/BuildingIcon").transform;
		loop.hud.stars = Children<Transform>(3, loop.hud.transform, "star").Select(t => t.gameObject).ToArray();
		// The replay controls, hidden until a replay shows them; the slider shows each frame it is moved to.
		loop.hud.replayHud = Add<Transform>("replayHud", loop.hud.transform).gameObject;
		loop.hud.replayHud.SetActive(false);
		loop.hud.replaySlider = Add<UnityEngine.UI.Slider>("replaySlider", loop.hud.replayHud.transform);
		loop.hud.replaySlider.onValueChanged.AddListener(loop.hud.OnReplaySliderValueChanged);
		ConfigureHud configure = Add<ConfigureHud>("ConfigureHud", loop.hud.transform);
		loop.hud.configureHeaderBar = configure.gameObject;
		loop.metaHud = Add<PlayerDataHud>("PlayerDataHud", root.transform);
		loop.trainerOverlay = Add<TrainerOverlay>("TrainerOverlay", root.transform);
		loop.infoOverlay = Add<InfoOverlay>("InfoOverlay", root.transform);
		loop.styles = Add<NanoStyles>("NanoStyles", root.transform);
		loop.nanoAudio = Add<NanoAudio>("NanoAudio", root.transform);
		BuildAudio(loop.nanoAudio);
		Add<HeroInventory>("HeroInventory", root.transform);

		loop.popups = Add<PopupManager>("PopupManager", root.transform);
		foreach (Type type in typeof(PanelWindow).Assembly.GetTypes()
				.Where(t => t.IsSubclassOf(typeof(PanelWindow)) && !t.IsAbstract).OrderBy(t => t.Name)) {
			if (!windowIds.TryGetValue(type.Name, out PopupId id))
				throw new InvalidOperationException("No PopupId known for window class " + type.Name);
			PanelWindow window = (PanelWindow)new GameObject(type.Name).AddComponent(type);
			window.transform.SetParent(loop.popups.transform);
			window.id = id;
		}
		// The credits have no class of their own (SettingsWindow.CreditsClicked shows the id over the
		// settings): a plain window, closed back to the settings.
		Add<PanelWindow>("CreditsPopup", loop.popups.transform).id = PopupId.creditsPopup;
		loop.pvp = loop.popups.GetComponentInChildren<MultiplayerWindow>();
		loop.alliances = loop.popups.GetComponentInChildren<AllianceWindow>();
		// The main menu's tiles that none of its fields holds.
		Transform menu = loop.popups.GetComponentInChildren<MainMenuWindow>().transform;
		Add<InventoryTile>("InventoryTile", menu);
		Add<PartInventoryTile>("PartInventoryTile", menu);
		Add<StarmapTile>("StarmapTile", menu);
		Add<AllianceTile>("AllianceTile", menu);
		Add<MissionsTile>("MissionsTile", menu);
		Add<WarpTile>("WarpTile", menu);
		BuildAlliance(loop.popups);
		BuildTitans(loop.popups);
		BuildTitanMissions(loop.popups);
		// One row for each daily mission slot (MissionWindow.Refresh fills them all).
		MissionWindow missions = loop.popups.GetComponentInChildren<MissionWindow>();
		missions.dailyMissions = Add<Collection>("dailyMissions", missions.transform);
		Children<MissionRow>(Config.MetaBalance.maxOpenDailyMissions, missions.dailyMissions.transform, "mission");
		// The settings' Play Games buttons with their labels (SignInButtonRefresh shows the one that fits).
		SettingsWindow settings = loop.popups.GetComponentInChildren<SettingsWindow>();
		UnityEngine.UI.Text signIn = Add<UnityEngine.UI.Text>("googleSignIn", settings.transform);
		UnityEngine.UI.Text signOut = Add<UnityEngine.UI.Text>("googleSignOut", settings.transform);
		signIn.text = "SIGN IN";
		signOut.text = "SIGN OUT";
		settings.googleSignIn = signIn.gameObject;
		settings.googleSignOut = signOut.gameObject;

		// The lists of bot and part icons: planning's hero slots (one a hero), enemies, hack and
		// drops; the summary's skills and part; the picker's items (each with its icon) and hacks;
		// the results' reward slots (at most three: XP, trophies or shards, cash or drop).
		PlanningWindow planning = loop.popups.GetComponentInChildren<PlanningWindow>();
		planning.botsAndBoostsCollection = BotIcons("botsAndBoosts", planning.transform, Config.Map.maxPlayerIngameHeroes);
		planning.enemyBotsCollection = BotIcons("enemyBots", planning.transform);
		planning.hackCollection = PartIcons("hack", planning.transform);
		planning.dropPartCollection = PartIcons("drops", planning.transform);
		SummaryPopup summary = loop.popups.GetComponentInChildren<SummaryPopup>();
		summary.skillInventoryIconCollection = BotIcons("skillIcons", summary.transform);
		summary.partCollection = PartIcons("part", summary.transform);
		PickItemPopup pick = loop.popups.GetComponentInChildren<PickItemPopup>();
		pick.itemCollection = Add<Collection>("items", pick.transform);
		Add<SubtitledItem>("item", pick.itemCollection.transform).inventoryIconCollection = BotIcons("icon", pick.itemCollection.transform.GetChild(0));
		pick.hackPartCollection = PartIcons("hacks", pick.transform);
		// The star map's node layout, used for every world: a place for each map of the longest
		// world in the config (ten) and for the end node past the last map.
		MapSelection starmap = loop.popups.GetComponentInChildren<MapSelection>();
		MapNodeContainer layout = Add<MapNodeContainer>("nodeContainer", starmap.transform);
		layout.nodePlaces = Children<NodePlacement>(11, layout.transform, "nodePlace");
		starmap.nodeContainers = new[] { layout };
		LootWindow loot = loop.popups.GetComponentInChildren<LootWindow>();
		loot.partIconsCollections = Enumerable.Range(0, 3).Select(i => PartIcons("partIcons" + i, loot.transform)).ToArray();
		// The results' victory animation, on the window's object, plays as the window shows: the
		// rewards shown, then a star at a time.
		loot.victoryAnimator = Animate(loot.gameObject, "loot/victory", Clip("loot/victory", ("RewardsShownEvent", 1f),
			("AnimEventStar1", 1.5f), ("AnimEventStar2", 2f)));
		// The warp track's goal animation plays while the goal reached shows; its end goes on to the
		// scroll through the animated object's relay.
		WarpEntryScreen warp = loop.popups.GetComponentInChildren<WarpEntryScreen>();
		warp.warpScroll = Add<WarpScroll>("warpScroll", warp.transform);
		WarpGoalRelay goal = Add<WarpGoalRelay>("goalReachedAnim", warp.warpScroll.transform);
		goal.scroll = warp.warpScroll;
		warp.warpScroll.goalReachedAnim = goal.gameObject;
		Animate(goal.gameObject, "warp/goalReached", Clip("warp/goalReached", ("AnimEventGoalAnimationDone", 1f)));
		// The trader's rows, each with its part icon.
		ShopWindow shop = loop.popups.GetComponentInChildren<ShopWindow>();
		shop.merchantItemCollection = Add<Collection>("merchantItems", shop.transform);
		Add<MerchantItem>("item", shop.merchantItemCollection.transform).partIconCollection = PartIcons("partIcon", shop.merchantItemCollection.transform.GetChild(0));
	}

	// The alliance window's tabs, in AllianceWindow.Tab order, each with its content and buttons: home
	// holds the join tab and the own alliance's page. Its lists of alliances, the emblems, the hack
	// icons of the shop, the buy and claim popups; the edit popup's minimum-level slider runs over the
	// player levels and hands each value to the popup.
	static void BuildAlliance(PopupManager popups)
	{
		AllianceWindow window = popups.GetComponentInChildren<AllianceWindow>();
		window.tabs = Add<NanoTabs>("tabs", window.transform);
		Transform home = Add<Transform>("home", window.tabs.transform);
		window.joinTab = Add<JoinAllianceTab>("joinTab", home);
		window.joinTab.allianceRowsCollection = AllianceRows("allianceRows", window.joinTab.transform);
		window.myAllianceCollection = AlliancePage("myAlliance", home);
		window.otherAllianceCollection = AlliancePage("otherAlliance", window.transform);
		window.shopTab = Add<AllianceShopTab>("shopTab", window.tabs.transform);
		window.shopTab.hacksForSaleCollection = PartIcons("hacksForSale", window.shopTab.transform);
		window.shopTab.guildEmblemCollection = Emblems(window.shopTab.transform);
		window.eventsTab = Add<AllianceActivityTab>("eventsTab", window.tabs.transform);
		window.othersTab = Add<OtherAlliancesTab>("othersTab", window.tabs.transform);
		window.othersTab.allianceRowsCollection = AllianceRows("allianceRows", window.othersTab.transform);
		window.othersTab.myAllianceRowCollection = AllianceRows("myAllianceRow", window.othersTab.transform);
		GameObject[] contents = { home.gameObject, window.shopTab.gameObject, window.eventsTab.gameObject, window.othersTab.gameObject };
		window.tabs.tabs = contents.Select(content => new NanoTabs.Tab {
			content = content,
			buttonSelected = Add<Transform>(content.name + "Selected", window.tabs.transform).gameObject,
			buttonNotSelected = Add<Transform>(content.name + "NotSelected", window.tabs.transform).gameObject,
		}).ToArray();
		BuyHackPopup buy = popups.GetComponentInChildren<BuyHackPopup>();
		buy.partCollection = PartIcons("part", buy.transform);
		EditAlliancePopup edit = popups.GetComponentInChildren<EditAlliancePopup>();
		edit.minLevelSlider = Add<UnityEngine.UI.Slider>("minLevelSlider", edit.transform);
		edit.minLevelSlider.minValue = 1;
		edit.minLevelSlider.maxValue = Config.MetaBalance.maxXpLevel;
		edit.minLevelSlider.onValueChanged.AddListener(edit.OnReplaySliderValueChanged);
		edit.guildEmblemCollection = Emblems(edit.transform);
		NewAllianceLevelPopup level = popups.GetComponentInChildren<NewAllianceLevelPopup>();
		level.guildEmblemCollection = Emblems(level.transform);
		AllianceHacksClaimPopup claim = popups.GetComponentInChildren<AllianceHacksClaimPopup>();
		claim.claimedHackCollection = Add<Collection>("claimedHacks", claim.transform);
		HackDonationRow donation = Add<HackDonationRow>("donation", claim.claimedHackCollection.transform);
		donation.hackIconCollection = PartIcons("hackIcon", donation.transform);
	}

	// A list of alliance rows, and a list holding an alliance's page, each with its emblem.
	static Collection AllianceRows(string name, Transform parent)
	{
		Collection rows = Add<Collection>(name, parent);
		AllianceInfoRow row = Add<AllianceInfoRow>("row", rows.transform);
		row.guildEmblemCollection = Emblems(row.transform);
		return rows;
	}

	static Collection AlliancePage(string name, Transform parent)
	{
		Collection pages = Add<Collection>(name, parent);
		AllianceInfoPage page = Add<AllianceInfoPage>("page", pages.transform);
		page.guildEmblemCollection = Emblems(page.transform);
		return pages;
	}

	// An emblem's list: its template with the four colours that its two-bit colour fields pick.
	static Collection Emblems(Transform parent)
	{
		Collection emblems = Add<Collection>("guildEmblem", parent);
		GuildEmblem emblem = Add<GuildEmblem>("emblem", emblems.transform);
		emblem.detailColor = new Color[4];
		emblem.symbolColor = new Color[4];
		return emblems;
	}

	// The titan screens. The inventory's titan icons and its details: a container for each part slot,
	// the part icon prefab, and a level frame for each bot level (indexed by level, 0 to max). The
	// equip window's part, its two ingredients, its breadcrumb (a gear's path is at most two deep:
	// the gear, its first-level gear, their drop) and the four waits of its craft animation. The
	// part inventory's and the unlock notice's icons; the summary's list of titans a part fits.
	static void BuildTitans(PopupManager popups)
	{
		Inventory inventory = popups.GetComponentInChildren<Inventory>();
		inventory.iconsCollection = BotIcons("icons", inventory.transform);
		InventoryItemDetails details = inventory.details = Add<InventoryItemDetails>("details", inventory.transform);
		details.partContainers = Children<Transform>(NanoBotModel.PARTS, details.transform, "partContainer").Select(t => t.gameObject).ToArray();
		details.partIconPrefab = Backgrounds(Resources.Load<PartIcon>("nano-main/PartIcon"));
		details.evolveLevelSprites = Blanks<Sprite>("inventory/evolveLevel", Config.MetaBalance.maxBotLevel + 1);
		EquipPopup equip = popups.GetComponentInChildren<EquipPopup>();
		equip.mainPartIconCollection = PartIcons("mainPart", equip.transform);
		equip.ingredientAIconCollection = PartIcons("ingredientA", equip.transform);
		equip.ingredientBIconCollection = PartIcons("ingredientB", equip.transform);
		equip.navPartsCollections = new[] { PartIcons("nav0", equip.transform), PartIcons("nav1", equip.transform) };
		equip.craftingAnimationTimers = new[] { 0.5f, 0.6f, 0.3f, 0.3f };
		PartInventoryPopup parts = popups.GetComponentInChildren<PartInventoryPopup>();
		parts.partCollection = PartIcons("parts", parts.transform);
		TitanUnlockedPopup unlocked = popups.GetComponentInChildren<TitanUnlockedPopup>();
		unlocked.iconCollection = BotIcons("icon", unlocked.transform);
		unlocked.gearCollection = PartIcons("gear", unlocked.transform);
		SummaryPopup summary = popups.GetComponentInChildren<SummaryPopup>();
		summary.equipChoices = Add<EquipChoiceList>("equipChoices", summary.transform);
		summary.equipChoices.botIconCollection = BotIcons("botIcons", summary.equipChoices.transform);
	}

	// The titan missions: the list's row (its reward and the titans on its mission), the setup
	// window's hero slots (three, one a hero of a mission), its heroes and reward, and the loot
	// combat's chest rewards.
	static void BuildTitanMissions(PopupManager popups)
	{
		TitanMissionsWindow missions = popups.GetComponentInChildren<TitanMissionsWindow>();
		missions.titanMissionRowCollection = Add<Collection>("rows", missions.transform);
		TitanMissionRow row = Add<TitanMissionRow>("row", missions.titanMissionRowCollection.transform);
		row.rewardIconCollection = TierIcons("reward", row.transform);
		row.titansOnMission = BotIcons("titans", row.transform);
		TitanMissionSetupWindow setup = popups.GetComponentInChildren<TitanMissionSetupWindow>();
		setup.selectedCollection = BotIcons("selected", setup.transform, 3);
		setup.heroesCollection = BotIcons("heroes", setup.transform);
		setup.rewardIconCollection = TierIcons("reward", setup.transform);
		TitanMissionCombatWindow combat = popups.GetComponentInChildren<TitanMissionCombatWindow>();
		combat.rewardIconCollection = TierIcons("rewards", combat.transform);
		// Its prefabs: the shot (its trail a particle system), the reward (its part icon) and the
		// hidden button put over each target.
		combat.shotPrefab = Resources.Load<TitanMissionShot>("nano-main/TitanMissionShot");
		combat.shotPrefab.trailPrefab = Resources.Load<ParticleSystem>("nano-main/TitanMissionShotTrail").gameObject;
		combat.rewardPrefab = Resources.Load<TitanMissionReward>("nano-main/TitanMissionReward");
		combat.rewardPrefab.partIconCollection = PartIcons("partIcon", combat.rewardPrefab.transform);
		combat.hiddenButtomPrefab = Resources.Load<HiddenButton>("nano-main/HiddenButton");
	}

	// A list of reward tier icons with its template: the blueprint background, then one for each
	// gear tier.
	static Collection TierIcons(string name, Transform parent)
	{
		Collection icons = Add<Collection>(name, parent);
		Add<RewardTierIcon>("icon", icons.transform).tierBackground = Blanks<Sprite>("reward/tierBackground", NanoPart.LAST_TIER + 1);
		return icons;
	}

	// A list of bot icons with count template icons: their frames, and a level frame for each bot
	// level.
	static Collection BotIcons(string name, Transform parent, int count = 1)
	{
		Collection icons = Add<Collection>(name, parent);
		for (int i = 0; i < count; i++) {
			InventoryIcon icon = Add<InventoryIcon>("icon", icons.transform);
			icon.backgrounds = Blanks<Sprite>("icon/background", 1);
			icon.slotOutlines = Blanks<Sprite>("icon/slotOutline", 1);
			icon.selectedAnimBGs = Blanks<Sprite>("icon/selectedAnimBG", 1);
			icon.evolveLevels = Blanks<Sprite>("icon/evolveLevel", Config.MetaBalance.maxBotLevel + 1);
		}
		return icons;
	}

	// A list of part icons with its template.
	static Collection PartIcons(string name, Transform parent)
	{
		Collection icons = Add<Collection>(name, parent);
		Backgrounds(Add<PartIcon>("icon", icons.transform));
		return icons;
	}

	// A part icon's background for each gear tier and hack rank (1-9).
	static PartIcon Backgrounds(PartIcon icon)
	{
		icon.tierBackground = Blanks<Sprite>("part/tierBackground", NanoPart.LAST_TIER + 1);
		icon.hackRankBackground = Blanks<Sprite>("part/hackRankBackground", 9);
		return icon;
	}

	// Channel sources are routed by ChannelType; effect clip lists are picked from at random, so
	// each holds one clip.
	static void BuildAudio(NanoAudio audio)
	{
		audio.mixerGroups = Blanks<AudioMixerGroup>("mixer", Enum.GetValues(typeof(NanoAudio.ChannelType)).Length);
		audio.ingameSongs = Blanks<AudioClip>("song", 1);
		audio.fx = new NanoAudio.Fx {
			botDies = Blanks<AudioClip>("botDies", 1), baseDies = Blanks<AudioClip>("baseDies", 1), titanDeploy = Blanks<AudioClip>("titanDeploy", 1),
			aboutToTitanDeploy = Blanks<AudioClip>("aboutToTitanDeploy", 1), titanSpecialActivation = Blanks<AudioClip>("titanSpecialActivation", 1),
			baseDeploy = Blanks<AudioClip>("baseDeploy", 1), titanDeath = Blanks<AudioClip>("titanDeath", 1),
		};
	}

	static void BuildGameMap()
	{
		GameMap map = Add<GameMap>("GameMap", null);
		Add<MatchReplay>("MatchReplay", map.transform).map = map;
		map.mapConfigure = Add<MapConfigure>("MapConfigure", map.transform);
		map.mapConfigure.map = map;
		map.nanoBotField = Add<Transform>("NanoBotField", map.transform);
		// The bot prefab: a bot and its look, one sprite for each of the eight facings a side.
		map.nanoBotPrefab = Resources.Load<GameObject>("nano-gamemap/NanoBot");
		NanoBot bot = map.nanoBotPrefab.AddComponent<NanoBot>();
		bot.visual = map.nanoBotPrefab.AddComponent<NanoBotVisual>();
		bot.visual.playerSprites = BotSprites("player");
		bot.visual.enemySprites = BotSprites("enemy");
		// A titan's look, its animator on its own object (where the animation events arrive).
		bot.visual.heroPrefab = Resources.Load<HeroVisual>("nano-gamemap/HeroVisual");
		bot.visual.heroPrefab.heroAnimator = bot.visual.heroPrefab.gameObject.AddComponent<Animator>();
	}

	static NanoBotVisual.BotSprite BotSprites(string side)
	{
		return new NanoBotVisual.BotSprite {
			basic = Blanks<Sprite>(side + "/basic", 8), tank = Blanks<Sprite>(side + "/tank", 8),
			killer = Blanks<Sprite>(side + "/killer", 8), harvester = Blanks<Sprite>(side + "/harvester", 8),
			infiltrator = Blanks<Sprite>(side + "/infiltrator", 8), supporter = Blanks<Sprite>(side + "/supporter", 8),
		};
	}

	// A map scene: no layout exists, so its root with the camera rig and the field's root only
	// (a test places field objects under that root).
	public static MapRoot BuildMap()
	{
		MapRoot root = Add<MapRoot>("MapRoot", null);
		root.mapObjectsRoot = Add<Transform>("MapObjects", root.transform);
		root.mapObjectsRoot.tag = "fieldPositionRoot";
		IngameCamera cameras = Add<IngameCamera>("CameraContainer", root.transform);
		// The camera rests until a special attack's end zooms it out, then hands the HUD back.
		Animate(cameras.gameObject, "map/camera", Clip("map/cameraIdle"), Clip("map/SpecialAttackEnds",
			("AnimEventStartZoomOutMove", 0f), ("AnimEventSpecialAttackCompleted", cameras.AttackZoomOutMoveTime)));
		root.cameraContainer = cameras.cameraContainer = cameras.gameObject;
		// One camera object for each camera type.
		cameras.cameraObjects = ((IngameCamera.CameraType[])Enum.GetValues(typeof(IngameCamera.CameraType)))
			.Select(type => new IngameCamera.CameraObject { type = type, cameraObject = Add<Camera>(type + "Camera", cameras.transform).gameObject })
			.ToArray();
		return root;
	}

	static void BuildMission()
	{
		TitanMissionMapRoot root = Add<TitanMissionMapRoot>("TitanMissionMapRoot", null);
		root.renderingCamera = Add<Camera>("RenderingCamera", root.transform);
		root.renderingCamera.gameObject.AddComponent<CameraShake>();
		// The camera's intro flight, on the root, ends by calling it.
		Animate(root.gameObject, "mission/cameraIntro", Clip("mission/cameraIntro", ("CameraIntroAnimationDone", 2f)));
		// One target position per chest slot.
		root.positions = Children<Transform>(LootChest.CHEST_SIZE, root.transform, "position").Select(t => t.gameObject).ToArray();
	}

	static T Add<T>(string name, Transform parent) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	static T[] Children<T>(int count, Transform parent, string name) where T : Component
	{
		return Enumerable.Range(0, count).Select(i => Add<T>(name + i, parent)).ToArray();
	}

	// Blank assets, as Resources gives them.
	static T[] Blanks<T>(string name, int count) where T : UnityEngine.Object
	{
		return Enumerable.Range(0, count).Select(i => Resources.Load<T>(name + i)).ToArray();
	}
}

/// <summary>
/// The warp goal animation's own script: hands the event at the end of its clip on to the warp
/// scroll it belongs to, as a relay on an animated object does in a scene.
/// </summary>
public class WarpGoalRelay : MonoBehaviour
{
	public WarpScroll scroll;

	void AnimEventGoalAnimationDone()
	{
		typeof(WarpScroll).GetMethod("AnimEventGoalAnimationDone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(scroll, null);
	}
}
