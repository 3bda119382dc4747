using System;
using System.IO;
using UnityEngine;
using Xunit;

// The start: host/ run with typed commands, as `dotnet run --project host` runs it, its output read
// as `screen` prints it.
public class HostTests : GameTest
{
	static string Host(string commands, params string[] args)
	{
		EnginePlayer.Reset();
		TextReader input = Console.In;
		TextWriter output = Console.Out;
		var printed = new StringWriter();
		Console.SetIn(new StringReader(commands));
		Console.SetOut(printed);
		try {
			Assert.Equal(0, Program.Main(args));
		} finally {
			Console.SetIn(input);
			Console.SetOut(output);
		}
		Assert.DoesNotContain("error:", printed.ToString());
		return printed.ToString();
	}

	// The planning's hack slot tapped (its PointerEventData given), a code typed and sent, and the second
	// of the star map's nodes picked, on a new player's first screens.
	[Fact]
	public void TapsTypingAndOneAmongSeveralReachTheGame()
	{
		string printed = Host("wait 3\nclick PartIcon#1.OnPointerClick\nscreen\n"
			+ "click PopupManager.Show enterCoupon\ntype CouponPopup.couponInputField \"12345\"\nclick CouponPopup.EnterCouponDone\nwait 4\nscreen\n"
			+ "click PopupManager.Show gamePlanning\nclick PlanningWindow.DeployClicked\nwait 6\nclick LootWindow.StarmapClicked\nclick NewMapNode#2.MapNodeClicked\nwait 2\nscreen\n");

		string[] screens = printed.Split("> screen");
		Assert.Contains("popup: pickItem", screens[1]);
		Assert.Contains("CouponPopup/errorLabel: " + LS.Get("w.coupon.text.wrong_code"), screens[2]);
		Assert.Contains("popup: gamePlanning", screens[3]);
		Assert.Contains("PlanningWindow/mapName: DRILL 2", screens[3]);
	}

	// A development build's pause window skips the training; a titan dragged onto a
	// mission's first slot sets the mission up, and it starts.
	[Fact]
	public void DevelopmentBuildAndATitanDraggedOntoAMission()
	{
		string printed = Host("wait 3\nclick PlanningWindow.DeployClicked\nclick NanoMainLoop.PauseClicked\nclick PausePopup.DebugSkipTutorialClicked\nwait 2\n"
			+ "click PopupManager.Show titanMissions\nclick TitanMissionRow#1.SetupClicked\ndrop InventoryIcon#4 InventoryIcon#1\nclick TitanMissionSetupWindow.StartClicked\nscreen\n",
			"--development");

		Assert.Equal(NanoMeta.BuildMode.development, NanoMeta.instance.buildMode);
		Assert.Contains("TitanMissionsWindow/timeLeftLabel: 00:02:00", printed);
	}
}
