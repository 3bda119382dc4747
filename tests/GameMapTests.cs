using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// The battle board (GameMap) on small maps the tests lay out: a new player is taken to the first
// map's planning, and the map scene is built with the layout asked for.
public class GameMapTests : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "nano-map-" + Guid.NewGuid().ToString("N"));
	Action<Transform> layout;

	public GameMapTests()
	{
		Environment.SetEnvironmentVariable("NANO_DATA", data);
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("NANO_DATA", null);
		Directory.Delete(data, true);
	}

	[Fact]
	public void EverySquareHoldsWhatStandsOnItWhileBotsMoveFightAndDie()
	{
		GameMap map = StartBattle(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 40);
			AddBuilding(field, Building.MainType.weakEnemy, 20, 26, 40);
		});
		bool died = false;
		for (int i = 0; i < 600 && map.record.endReason == "unknown"; i++) {
			Frame(map);
			AssertBoardMatchesBots(map);
			died |= map.nanoBots.Any(b => b.type == Entity.dyingBot || b.type == Entity.corpse);
		}
		Assert.True(died, "no bot died");
	}

	[Fact]
	public void ExplosionHurtsOnlyTheOtherSidesBotsWithinItsRadius()
	{
		GameMap map = StartBattle(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 60);
			AddBuilding(field, Building.MainType.weakEnemy, 20, 50, 0);
		});
		while (map.turn < 2)
			Frame(map);
		Pos center = new Pos(map.player.home.pos.x, map.player.home.pos.y + 5);
		NanoBot[] bots = map.nanoBots.Where(b => b.IsBot()).ToArray();
		Pos[] posBefore = bots.Select(b => b.pos).ToArray();
		float[] hpBefore = bots.Select(b => b.hpLeft).ToArray();
		bool[] inside = bots.Select(b => b.pos.SquaredRangeTo(center) <= 2.5f * 2.5f).ToArray();

		// a blast of the player's own titan
		map.ExplodeAt(center, 2.5f, 500, false);
		Assert.Equal(hpBefore, bots.Select(b => b.hpLeft));
		map.ExplodeAt(center, 2.5f, 500, true);

		Assert.Contains(true, inside);
		Assert.Contains(false, inside);
		for (int i = 0; i < bots.Length; i++) {
			if (inside[i]) {
				Assert.True(bots[i].hpLeft < hpBefore[i], "bot at " + posBefore[i] + " not hit");
			} else {
				Assert.Equal(hpBefore[i], bots[i].hpLeft);
				Assert.Equal(posBefore[i], bots[i].pos);
			}
		}
	}

	[Fact]
	public void BattleIsWonWhenTheEnemySpawnPointFalls()
	{
		GameMap map = StartBattle(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 80);
			AddBuilding(field, Building.MainType.weakEnemy, 20, 26, 0);
		});
		RunBattle(map);

		Assert.True(map.record.won);
		Assert.Equal(PlayRecord.RESULT_WON, map.record.endReason);
		Assert.True(map.record.stars >= 1);
		Assert.True(map.buildings.Single(b => b.IsEnemySpawn()).IsDestroyed());
		RunUntil(() => map.master.popups.IsActive(PopupId.loot));
	}

	[Fact]
	public void BattleIsLostWhenTheHomeFalls()
	{
		GameMap map = StartBattle(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 0);
			AddBuilding(field, Building.MainType.toughEnemy, 20, 28, 150);
		});
		RunBattle(map);

		Assert.False(map.record.won);
		Assert.Equal(PlayRecord.RESULT_FAIL, map.record.endReason);
		Assert.True(map.player.home.IsDestroyed());
		RunUntil(() => map.master.popups.IsActive(PopupId.lost) || map.master.popups.IsActive(PopupId.loot));
	}

	// Each bot on the board is marked on its square, and each marked square names a bot standing
	// there.
	static void AssertBoardMatchesBots(GameMap map)
	{
		for (int i = 0; i < map.nanoBots.Length; i++) {
			NanoBot nb = map.nanoBots[i];
			if (nb.type == Entity.none)
				continue;
			Occupier occ = map.OccupierIn(nb.pos);
			Assert.True(occ.type == nb.type && occ.no == i, nb.type + " " + i + " at " + nb.pos + " but the square holds " + occ.type + " " + occ.no);
		}
		for (int x = 0; x < GameMap.XSIZE; x++) {
			for (int y = 0; y < GameMap.YSIZE; y++) {
				Occupier occ = map.OccupierIn(new Pos(x, y));
				if (occ.IsBotOrCorpse()) {
					NanoBot nb = map.CorpseOrBot(occ);
					Assert.True(nb.type == occ.type && nb.pos == new Pos(x, y), "square " + new Pos(x, y) + " holds " + occ.type + " " + occ.no + ", which is a " + nb.type + " at " + nb.pos);
				}
			}
		}
	}

	GameMap StartBattle(Action<Transform> layout)
	{
		this.layout = layout;
		NanoMainLoop loop = StartGame();
		GameMap map = loop.map;
		RunUntil(() => map.InPlanning());
		map.PlanningDone();
		map.CountdownDone();
		Assert.True(map.Running());
		return map;
	}

	static void RunBattle(GameMap map)
	{
		for (int i = 0; i < 9000 && map.record.endReason == "unknown"; i++)
			Frame(map);
		Assert.NotEqual("unknown", map.record.endReason);
	}

	// One frame; the trainer's hints, which pause the battle, are dismissed.
	static void Frame(GameMap map)
	{
		if (map.master.trainerOverlay.IsActive())
			map.master.trainerOverlay.Hide();
		EnginePlayer.Frame();
	}

	static void RunUntil(Func<bool> done)
	{
		for (int i = 0; i < 900 && !done(); i++)
			EnginePlayer.Frame();
		Assert.True(done(), "still waiting after 30 s of frames");
	}

	static Building AddBuilding(Transform field, Building.MainType type, int x, int y, int botCloud)
	{
		Building b = Add<Building>(field);
		b.transform.localPosition = new Vector3(x, y, 0);
		b.buildingType = type;
		b.initialBotCloudSize = botCloud;
		return b;
	}

	NanoMainLoop StartGame()
	{
		EnginePlayer.Reset();
		EnginePlayer.RegisterScene("nano-boot", () => {
			NanoMeta meta = Add<NanoMeta>(null);
			Add<StoreHub>(meta.transform);
			Add<CloudHub>(meta.transform);
			Add<ReplayHub>(meta.transform);
		});
		EnginePlayer.RegisterScene("nano-main", BuildMain);
		EnginePlayer.RegisterScene("nano-gamemap", BuildGameMap);
		EnginePlayer.RegisterDefaultScene(BuildMap);
		Application.LoadLevel("nano-boot");
		RunUntil(() => NanoMainLoop.instance != null && NanoMainLoop.instance.state == NanoMainLoop.State.running
			&& !NanoMeta.instance.Busy());
		return NanoMainLoop.instance;
	}

	static void BuildMain()
	{
		GameObject root = new GameObject("nano-main");
		NanoMainLoop loop = Add<NanoMainLoop>(root.transform);
		loop.rootForPermanent = root;
		loop.hud = Add<NanoGameHud>(root.transform);
		// Two heroes, an attack and a boost icon each.
		loop.hud.botIconsCollection = Enumerable.Range(0, 4).Select(i => {
			Collection icons = Add<Collection>(loop.hud.transform);
			InventoryIcon icon = Add<InventoryIcon>(icons.transform);
			icon.backgrounds = icon.slotOutlines = icon.selectedAnimBGs = icon.evolveLevels = new[] { Resources.Load<Sprite>("icon") };
			return icons;
		}).ToArray();
		loop.hud.stars = Enumerable.Range(0, 3).Select(i => Add<Transform>(loop.hud.transform).gameObject).ToArray();
		loop.hud.configureHeaderBar = Add<ConfigureHud>(loop.hud.transform).gameObject;
		loop.hud.buildingIconPrefab = Resources.Load<BuildingIcon>("test/BuildingIcon").transform;
		loop.nanoAudio = Add<NanoAudio>(root.transform);
		loop.nanoAudio.mixerGroups = Enum.GetNames(typeof(NanoAudio.ChannelType)).Select(n => Resources.Load<AudioMixerGroup>(n)).ToArray();
		loop.nanoAudio.fx = new NanoAudio.Fx {
			botDies = new[] { Resources.Load<AudioClip>("botDies") }, baseDies = new[] { Resources.Load<AudioClip>("baseDies") },
			titanDeath = new[] { Resources.Load<AudioClip>("titanDeath") }, baseDeploy = new[] { Resources.Load<AudioClip>("baseDeploy") },
		};
		loop.popups = Add<PopupManager>(root.transform);
		Window<MainMenuWindow>(loop, PopupId.mainMenu);
		Window<ConnectingWindow>(loop, PopupId.connecting);
		Window<ClickToReconnectPopup>(loop, PopupId.clickToReconnectPopup);
		Window<LoadingWindow>(loop, PopupId.loading);
		Window<PlanningWindow>(loop, PopupId.gamePlanning);
		Window<PausePopup>(loop, PopupId.paused);
		Window<LastChanceWindow>(loop, PopupId.lastChance);
		Window<LoseWindow>(loop, PopupId.lost);
		Window<LootWindow>(loop, PopupId.loot);
		Window<EquipPopup>(loop, PopupId.equipPopup);
		loop.pvp = Window<MultiplayerWindow>(loop, PopupId.pvpArena);
		loop.alliances = Window<AllianceWindow>(loop, PopupId.alliance);
	}

	static void BuildGameMap()
	{
		GameMap map = Add<GameMap>(null);
		map.mapConfigure = Add<MapConfigure>(map.transform);
		map.mapConfigure.map = map;
		Add<MatchReplay>(map.transform).map = map;
		map.nanoBotField = Add<Transform>(map.transform);
		// The bot prefab: a bot and its look, with one sprite a side.
		map.nanoBotPrefab = Resources.Load<GameObject>("test/NanoBot");
		NanoBot bot = map.nanoBotPrefab.AddComponent<NanoBot>();
		bot.visual = map.nanoBotPrefab.AddComponent<NanoBotVisual>();
		bot.visual.playerSprites = new NanoBotVisual.BotSprite { basic = new[] { Resources.Load<Sprite>("player") } };
		bot.visual.enemySprites = new NanoBotVisual.BotSprite { basic = new[] { Resources.Load<Sprite>("enemy") } };
	}

	// A map scene: its root, a camera, and the field objects of the test's layout.
	void BuildMap()
	{
		MapRoot root = Add<MapRoot>(null);
		root.cameraContainer = Add<Transform>(root.transform).gameObject;
		Camera camera = Add<Camera>(root.cameraContainer.transform);
		IngameCamera ingame = Add<IngameCamera>(root.transform);
		ingame.cameraObjects = new[] { new IngameCamera.CameraObject { type = IngameCamera.CameraType.classic, cameraObject = camera.gameObject } };
		root.mapObjectsRoot = Add<Transform>(root.transform);
		root.mapObjectsRoot.tag = "fieldPositionRoot";
		layout(root.mapObjectsRoot);
	}

	static T Window<T>(NanoMainLoop loop, PopupId id) where T : PanelWindow
	{
		T window = Add<T>(loop.popups.transform);
		window.id = id;
		return window;
	}

	static T Add<T>(Transform parent) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		if (parent != null)
			go.transform.SetParent(parent);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}
}
