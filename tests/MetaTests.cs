using System;
using System.IO;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

// The game's backend client (NanoMeta) against the backend stand-in, from a start of the game.
public class MetaTests : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "nano-meta-" + Guid.NewGuid().ToString("N"));

	public MetaTests()
	{
		Environment.SetEnvironmentVariable("NANO_DATA", data);
		NanoServer.Backend.Unreachable = false;
	}

	public void Dispose()
	{
		NanoServer.Backend.Unreachable = false;
		Environment.SetEnvironmentVariable("NANO_DATA", null);
		Directory.Delete(data, true);
	}

	[Fact]
	public void SaveComesBackTheSameAfterASecondStart()
	{
		NanoMainLoop loop = StartGame();
		string pid = NanoMeta.instance.playerId;
		// as a loaded save has it
		Achievement.UpdateProgressByPlayer(loop.pdata);
		loop.pdata.AwardTokens(15, string.Empty);
		RunUntil(() => !loop.pdata.shouldSerialize && !NanoMeta.instance.IsSyncingSave());
		string saved = PlayerData(loop);

		loop = StartGame();

		Assert.Equal(pid, NanoMeta.instance.playerId);
		Assert.True(NanoMeta.instance.hadSaveGame);
		Assert.Equal(saved, PlayerData(loop));
	}

	[Fact]
	public void ServerTimeRunsOnFromTheBackendClock()
	{
		StartGame();
		Time.timeScale = 0f;
		int clock = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		int first = NanoMeta.instance.ServerTimeNow();
		for (int i = 0; i < 90; i++)
			EnginePlayer.Frame();

		Assert.InRange(first, clock - 5, clock + 1);
		Assert.InRange(NanoMeta.instance.ServerTimeNow() - first, 2, 4);
	}

	static string PlayerData(NanoMainLoop loop)
	{
		JSONObject save = new JSONObject();
		loop.pdata.SerializeTo(save);
		return save.GetObject("pdata").ToString();
	}

	static void RunUntil(Func<bool> done)
	{
		for (int i = 0; i < 900 && !done(); i++)
			EnginePlayer.Frame();
		Assert.True(done(), "still waiting after 30 s of frames");
	}

	// Starts the game anew (the data folder stays) and runs it until the start-up requests are done.
	static NanoMainLoop StartGame()
	{
		EnginePlayer.Reset();
		EnginePlayer.RegisterScene("nano-boot", () => {
			GameObject boot = new GameObject("NanoMeta");
			boot.AddComponent<NanoMeta>();
			Add<StoreHub>(boot.transform);
			Add<CloudHub>(boot.transform);
			Add<ReplayHub>(boot.transform);
		});
		EnginePlayer.RegisterScene("nano-main", BuildMain);
		EnginePlayer.RegisterScene("nano-gamemap", () => {
			GameMap map = Add<GameMap>(null);
			map.mapConfigure = Add<MapConfigure>(map.transform);
			map.mapConfigure.map = map;
			Add<MatchReplay>(map.transform).map = map;
			map.nanoBotField = Add<Transform>(map.transform);
		});
		EnginePlayer.RegisterDefaultScene(() => {
			MapRoot root = Add<MapRoot>(null);
			root.cameraContainer = Add<Transform>(root.transform).gameObject;
			Add<Camera>(root.cameraContainer.transform);
		});
		Application.LoadLevel("nano-boot");
		RunUntil(() => NanoMainLoop.instance != null && NanoMainLoop.instance.state == NanoMainLoop.State.running
			&& !NanoMeta.instance.Busy());
		return NanoMainLoop.instance;
	}

	// The main loop with its HUD and the windows these tests go through.
	static void BuildMain()
	{
		GameObject root = new GameObject("nano-main");
		NanoMainLoop loop = Add<NanoMainLoop>(root.transform);
		loop.rootForPermanent = root;
		loop.hud = Add<NanoGameHud>(root.transform);
		loop.hud.botIconsCollection = Enumerable.Range(0, 4).Select(i => Add<Collection>(loop.hud.transform)).ToArray();
		loop.hud.stars = Enumerable.Range(0, 3).Select(i => Add<Transform>(loop.hud.transform).gameObject).ToArray();
		loop.hud.configureHeaderBar = Add<ConfigureHud>(loop.hud.transform).gameObject;
		loop.popups = Add<PopupManager>(root.transform);
		Window<MainMenuWindow>(loop, PopupId.mainMenu);
		Window<ConnectingWindow>(loop, PopupId.connecting);
		Window<ClickToReconnectPopup>(loop, PopupId.clickToReconnectPopup);
		Window<LoadingWindow>(loop, PopupId.loading);
		Window<PlanningWindow>(loop, PopupId.gamePlanning);
		loop.pvp = Window<MultiplayerWindow>(loop, PopupId.pvpArena);
		loop.alliances = Window<AllianceWindow>(loop, PopupId.alliance);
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
