using System;
using UnityEngine;
using Xunit;

// The game's backend client (NanoMeta) against the backend stand-in, from a start of the game.
public class MetaTests : GameTest
{
	// The clock starts at the wall clock, runs with the game's unscaled time across replies, and a
	// second start goes on from where the first left it.
	[Fact]
	public void ServerTimeRunsWithTheGameAndNeverStepsBack()
	{
		NanoMainLoop loop = StartGame();
		Time.timeScale = 0f;
		int clock = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		int first = NanoMeta.instance.ServerTimeNow();
		int last = first;
		for (int i = 0; i < 900; i++) {
			// a reply every second
			if (i % 30 == 0)
				loop.pdata.shouldSerialize = true;
			Frames(1);
			Assert.True(NanoMeta.instance.ServerTimeNow() >= last);
			last = NanoMeta.instance.ServerTimeNow();
		}

		Assert.InRange(first, clock - 5, clock + 1);
		Assert.InRange(last - first, 29, 31);
		StartGame();
		Assert.True(NanoMeta.instance.ServerTimeNow() >= last);
	}
}
