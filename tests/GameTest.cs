using System;
using System.IO;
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

	// A start as the host makes it, up to the frame the first screen (main menu or planning) shows.
	// A layout, if given, places field objects under each map scene's field root.
	protected static NanoMainLoop StartGame(Action<Transform> layout = null)
	{
		EnginePlayer.Reset();
		Scenes.RegisterAll();
		if (layout != null)
			EnginePlayer.RegisterDefaultScene(() => layout(Scenes.BuildMap().mapObjectsRoot));
		Application.LoadLevel("nano-boot");
		RunUntil(() => NanoMainLoop.instance != null && NanoMeta.instance != null && !NanoMeta.instance.LoadingInitialData()
			&& (NanoMainLoop.instance.popups.IsActive(PopupId.mainMenu) || NanoMainLoop.instance.popups.IsActive(PopupId.gamePlanning)));
		return NanoMainLoop.instance;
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

	// A building of a map's layout on square (x, y), with its cloud of bots.
	protected static Building AddBuilding(Transform field, Building.MainType type, int x, int y, int botCloud)
	{
		Building b = new GameObject(type.ToString()).AddComponent<Building>();
		b.transform.SetParent(field);
		b.transform.localPosition = new Vector3(x, y, 0);
		b.buildingType = type;
		b.initialBotCloudSize = botCloud;
		return b;
	}
}
