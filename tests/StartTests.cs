using Xunit;

// The game started through host's scene builders reaches the first screen NanoMainLoop.StartAfterInit picks;
// a player's save (NanoMeta against the backend stand-in) comes back whole on the next start.
public class StartTests : GameTest
{
	[Fact]
	public void NewPlayerStartsOnTheFirstTrainingMap()
	{
		NanoMainLoop loop = StartGame();

		Assert.Equal(PopupId.gamePlanning, loop.popups.ActiveId());
		Assert.False(NanoMeta.instance.hadSaveGame);
		Assert.Equal(1, loop.map.activeMap.no);
		Assert.Equal("training", loop.map.activeWorld.worldId);
		// The map loaded under the planning window is handed to it: the minimap in place of the overlay.
		RunUntil(() => loop.map.MapLoaded());
		Assert.True(PlanningWindow.instance.miniMap.gameObject.activeSelf);
		Assert.False(PlanningWindow.instance.loadingMapOverlay.activeSelf);
	}

	[Fact]
	public void PlayerWithASaveStartsOnTheMainMenuThatTheGenuineCheckPops()
	{
		NanoMainLoop loop = StartGame();
		// Past the training maps, as the pause window's skip-tutorial button leaves a player.
		loop.pdata.SkipTutorial();
		Save(loop);
		string saved = SaveData(loop).GetObject("pdata").ToString();

		loop = StartGame();

		Assert.Equal(PopupId.mainMenu, loop.popups.ActiveId());
		Assert.True(NanoMeta.instance.hadSaveGame);
		Assert.Equal(NanoWorld.lastTrainingMapNo, loop.pdata.lastOpenMapNo);
		Assert.Equal(saved, SaveData(loop).GetObject("pdata").ToString());
		// Not genuine: half a second after it shows, the main menu pops itself.
		Frames(14);
		Assert.True(MainMenuWindow.instance.isShown);
		Frames(2);
		Assert.False(MainMenuWindow.instance.isShown);
		Assert.Equal(PopupId.none, loop.popups.ActiveId());
	}
}
