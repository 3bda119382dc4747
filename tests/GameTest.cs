using System;
using System.IO;
using System.Text.Json.Nodes;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

// Base of the tests that run the game: a data folder of their own, the game started as the host
// starts it (host's scene builders), and frames run until something holds.
public abstract class GameTest : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "nano-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("NANO_DATA", data);
	}

	public virtual void Dispose()
	{
		EnginePlayer.Reset();
		Environment.SetEnvironmentVariable("NANO_DATA", null);
		if (Directory.Exists(data))
			Directory.Delete(data, true);
	}

	// A start as the host makes it, up to the frame the first screen (main menu or planning) shows,
	// or what else is waited for. A layout, if given, places field objects under each map scene's
	// field root.
	protected static NanoMainLoop StartGame(Action<Transform> layout = null, Func<NanoMainLoop, bool> until = null)
	{
		EnginePlayer.Reset();
		Scenes.RegisterAll();
		if (layout != null)
			EnginePlayer.RegisterDefaultScene(() => layout(Scenes.BuildMap().mapObjectsRoot));
		Application.LoadLevel("nano-boot");
		until = until ?? FirstScreenShown;
		RunUntil(() => NanoMainLoop.instance != null && until(NanoMainLoop.instance));
		return NanoMainLoop.instance;
	}

	static bool FirstScreenShown(NanoMainLoop loop)
	{
		return NanoMeta.instance != null && !NanoMeta.instance.LoadingInitialData()
			&& (loop.popups.IsActive(PopupId.mainMenu) || loop.popups.IsActive(PopupId.gamePlanning));
	}

	protected static void RunUntil(Func<bool> done, int maxFrames = 900)
	{
		for (int i = 0; i < maxFrames && !done(); i++)
			EnginePlayer.Frame();
		Assert.True(done(), "still waiting after " + maxFrames + " frames");
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			EnginePlayer.Frame();
	}

	// The player's progress saved: the backend holds the save.
	protected static void Save(NanoMainLoop loop)
	{
		loop.pdata.shouldSerialize = true;
		RunUntil(() => !loop.pdata.shouldSerialize && !NanoMeta.instance.Busy());
	}

	// The player kept on the device (or the one numbered pid) started anew, once the genuine check has
	// popped the main menu and the start's requests are answered.
	protected static NanoMainLoop Restart(string pid = null, Action<Transform> layout = null)
	{
		if (pid != null)
			PlayerPrefs.SetInt("playerId", int.Parse(pid));
		NanoMainLoop loop = StartGame(layout);
		RunUntil(() => loop.popups.ActiveId() == PopupId.none && !NanoMeta.instance.Busy());
		return loop;
	}

	// What the player's save holds now: {"records": ..., "pdata": ...}.
	protected static JSONObject SaveData(NanoMainLoop loop)
	{
		JSONObject save = new JSONObject();
		loop.pdata.SerializeTo(save);
		return save;
	}

	// A player given progress (as the pause window's debug buttons give it), saved, and started anew.
	protected static NanoMainLoop StartWithSave(Action<NanoPlayerData> progress)
	{
		NanoMainLoop loop = StartGame();
		progress(loop.pdata);
		Save(loop);
		return Restart();
	}

	// A player past the training maps, as the pause window's skip-tutorial button leaves one, with the
	// first world open, as the star map opens it; on the main menu's place (popped by the genuine
	// check), the first map's planning put away.
	protected static NanoMainLoop PastTraining(Action<Transform> layout = null, bool worldOpen = true)
	{
		NanoMainLoop loop = StartGame(layout);
		RunUntil(() => loop.map.MapLoaded());
		loop.pdata.SkipTutorial();
		if (worldOpen)
			loop.pdata.UnlockNewWorld(NanoMeta.instance.ServerTimeNow());
		loop.map.TurnOff();
		loop.popups.Hide();
		return loop;
	}

	// A new player's first battle on a field with a home and an enemy spawn point, deployed and past
	// the countdown.
	protected static NanoMainLoop FirstBattle()
	{
		NanoMainLoop loop = StartGame(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 20);
			AddBuilding(field, Building.MainType.weakEnemy, 20, 50, 0);
		});
		RunUntil(() => loop.map.MapLoaded() && loop.map.InPlanning());
		Deploy(loop);
		return loop;
	}

	// The planning window's deploy, and the countdown run out.
	protected static void Deploy(NanoMainLoop loop)
	{
		PlanningWindow.instance.DeployClicked();
		RunUntil(() => loop.map.Running());
	}

	// A touch on the field square, handled on the next frame.
	protected static void Touch(NanoMainLoop loop, Pos pos)
	{
		loop.map.lastTouchPos = pos;
		Frames(1);
	}

	// Frames of a battle until done, each hint of the trainer dismissed as the player would.
	protected static void Play(NanoMainLoop loop, Func<bool> done)
	{
		RunUntil(() => {
			if (loop.trainerOverlay.IsActive())
				loop.trainerOverlay.DismissClicked();
			return done();
		}, 9000);
	}

	// Deploy, a touch sending the bots to the target, and the battle played to its end.
	protected static void Attack(NanoMainLoop loop, Pos target)
	{
		Deploy(loop);
		loop.map.lastTouchPos = target;
		Play(loop, () => !loop.map.GamePlayed());
	}

	// The back key, pressed for one frame.
	protected static void Back()
	{
		EnginePlayer.PressKey(KeyCode.Escape);
		EnginePlayer.Frame();
	}

	// The backend stand-in's data files, and a request of player pid answered.
	protected static string ServerFile(string file)
	{
		return Path.Combine(EnginePlayer.DataFolder, "server", file + ".json");
	}

	protected static JsonObject Server(string file)
	{
		return JsonNode.Parse(File.ReadAllText(ServerFile(file))).AsObject();
	}

	protected static void EditServer(string file, Action<JsonObject> edit)
	{
		JsonObject data = Server(file);
		edit(data);
		File.WriteAllText(ServerFile(file), data.ToJsonString());
	}

	protected static JSONObject Request(string request, string pid = null, JSONObject args = null)
	{
		args = args ?? new JSONObject();
		if (pid != null)
			args.Add("playerId", pid);
		return NanoServer.Backend.Handle(request, args);
	}

	// A building of a map's layout on square (x, y), with its cloud of bots.
	protected static Building AddBuilding(Transform field, Building.MainType type, int x, int y, int botCloud)
	{
		Building building = new GameObject(type.ToString()).AddComponent<Building>();
		building.transform.SetParent(field);
		building.transform.localPosition = new Vector3(x, y, 0);
		building.buildingType = type;
		building.initialBotCloudSize = botCloud;
		return building;
	}
}
