using System;
using UnityEngine;
using Xunit;

// The game's backend client (NanoMeta) against the backend stand-in, from a start of the game.
public class MetaTests : GameTest
{
	[Fact]
	public void ServerTimeRunsOnFromTheBackendClock()
	{
		StartGame();
		Time.timeScale = 0f;
		int clock = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		int first = NanoMeta.instance.ServerTimeNow();
		Frames(90);

		Assert.InRange(first, clock - 5, clock + 1);
		Assert.InRange(NanoMeta.instance.ServerTimeNow() - first, 2, 4);
	}
}
