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
	protected static NanoMainLoop StartGame()
	{
		EnginePlayer.Reset();
		Scenes.RegisterAll();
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
}
