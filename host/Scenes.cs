using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The scene builders: what each scene of the game holds, built as the engine player would load it.
/// Each builds only the objects the scene's scripts need and links the references between them;
/// the engine stand-in fills every other inspector field with a blank placeholder afterwards.
/// </summary>
public static class Scenes
{
	public static readonly string[] MissionScenes = { "mission-alphacentauri", "mission-mars", "mission-snowworld", "mission-crystalworld" };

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
		EnginePlayer.RegisterDefaultScene(BuildMap);
	}

	static void BuildBoot()
	{
		NanoMeta meta = Add<NanoMeta>("NanoMeta", null);
		Add<StoreHub>("StoreHub", meta.transform);
		Add<CloudHub>("CloudHub", meta.transform);
		Add<ReplayHub>("ReplayHub", meta.transform);
		meta.heroVisuals = Add<HeroVisualList>("HeroVisuals", meta.transform);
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
				normalAttack = Resources.Load<HeroAttack>("heroes/" + type + "/normalAttack"),
				specialAttack = Resources.Load<HeroAttack>("heroes/" + type + "/specialAttack"),
				onDropAttack = Resources.Load<HeroAttack>("heroes/" + type + "/onDropAttack"),
				onDeathAttack = Resources.Load<HeroAttack>("heroes/" + type + "/onDeathAttack"),
			}).ToArray();
	}

	static void BuildMain()
	{
		GameObject root = new GameObject("nano-main");
		NanoMainLoop loop = Add<NanoMainLoop>("NanoMainLoop", root.transform);
		loop.rootForPermanent = root;
		loop.hud = Add<NanoGameHud>("NanoGameHud", root.transform);
		// Two heroes, an attack and a boost icon each; three stars.
		loop.hud.botIconsCollection = Children<Collection>(4, loop.hud.transform, "botIcons");
		foreach (Collection icons in loop.hud.botIconsCollection) {
			// The template icon: its frames, and a level frame for each bot level.
			InventoryIcon icon = Add<InventoryIcon>("icon", icons.transform);
			icon.backgrounds = Blanks<Sprite>("icon/background", 1);
			icon.slotOutlines = Blanks<Sprite>("icon/slotOutline", 1);
			icon.selectedAnimBGs = Blanks<Sprite>("icon/selectedAnimBG", 1);
			icon.evolveLevels = Blanks<Sprite>("icon/evolveLevel", Config.MetaBalance.maxBotLevel + 1);
		}
		loop.hud.stars = Children<Transform>(3, loop.hud.transform, "star").Select(t => t.gameObject).ToArray();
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
		loop.pvp = loop.popups.GetComponentInChildren<MultiplayerWindow>();
		loop.alliances = loop.popups.GetComponentInChildren<AllianceWindow>();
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
	}

	static NanoBotVisual.BotSprite BotSprites(string side)
	{
		return new NanoBotVisual.BotSprite {
			basic = Blanks<Sprite>(side + "/basic", 8), tank = Blanks<Sprite>(side + "/tank", 8),
			killer = Blanks<Sprite>(side + "/killer", 8), harvester = Blanks<Sprite>(side + "/harvester", 8),
			infiltrator = Blanks<Sprite>(side + "/infiltrator", 8), supporter = Blanks<Sprite>(side + "/supporter", 8),
		};
	}

	// A map scene: no layout exists, so its root with the camera rig and the field's root only.
	static void BuildMap()
	{
		MapRoot root = Add<MapRoot>("MapRoot", null);
		root.mapObjectsRoot = Add<Transform>("MapObjects", root.transform);
		root.mapObjectsRoot.tag = "fieldPositionRoot";
		IngameCamera cameras = Add<IngameCamera>("CameraContainer", root.transform);
		cameras.gameObject.AddComponent<Animator>();
		root.cameraContainer = cameras.cameraContainer = cameras.gameObject;
		// One camera object for each camera type.
		cameras.cameraObjects = ((IngameCamera.CameraType[])Enum.GetValues(typeof(IngameCamera.CameraType)))
			.Select(type => new IngameCamera.CameraObject { type = type, cameraObject = Add<Camera>(type + "Camera", cameras.transform).gameObject })
			.ToArray();
	}

	static void BuildMission()
	{
		TitanMissionMapRoot root = Add<TitanMissionMapRoot>("TitanMissionMapRoot", null);
		root.renderingCamera = Add<Camera>("RenderingCamera", root.transform);
		root.renderingCamera.gameObject.AddComponent<CameraShake>();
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
