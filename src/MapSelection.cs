/*
 * Drives a world-selection panel: it picks a world to display, builds one icon per world, and
 * shows either that world's map nodes or what is needed to unlock it. Prepare registers three
 * sweeper callbacks that step the selection to neighbouring worlds, and every selection change
 * goes through SelectWorld into Refresh. When the shown world is the one waiting to be unlocked,
 * Refresh schedules AnimUnlockOver three seconds later, which performs the unlock and refreshes
 * again. The world field persists between showings; ExtraShow clears it only while the map is in
 * warp, and ResetWorld clears it on request.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MapSelection : PanelWindow
{
	//////
	//////// Properties
	//////

	public Collection worldIconCollection;
	public Collection mapNodesCollection;

	public MapNodeContainer[] nodeContainers;
	public PlanetGraphics planetGraphics;

	public GameObject worldUnlockedContent;
	public Text rewardCashLabel;
	public GameObject lockedContent;
	public Text starNeedLabel;
	public GameObject starNeedFulfilledIndicator;
	public GameObject previousMapsWonFulfilledIndicator;

	public Collection unlockBonusPreIconCollection;
	PartIcon unlockRewardIcon;

	public Text planetNameLabel;

	public SweepedSection sweeper;

	public ScrollRect planetsScrollRect;

	NanoWorld world;
	bool unlocking;
	float oldHorizontalPos;

	//////
	//////// Singleton
	//////

	public static MapSelection instance;

	//////
	//////// Init
	//////

	public override void Prepare()
	{
		instance = this;

		// CanProceed, SweepEndReached and SweepShift all read world, so sweeping relies on a
		// Refresh having already selected one.
		sweeper.SetCallbacks(CanProceed, SweepEndReached, SweepShift);

		// The icon is fetched once here and reused for the cash reward of whichever locked world
		// is shown.
		unlockRewardIcon = unlockBonusPreIconCollection.GetFirstObject<PartIcon>();

		base.Prepare();
	}

	protected override void ExtraShow()
	{
		if(master.map.inWarp)
		{
			master.map.ResetActiveMap();
			world = null;
		}
		master.metaHud.Refresh(false);
		Refresh();
		// Refresh must come first so that world is set before SetScrollerByCurrentWorld reads
		// world.no.
		SetScrollerByCurrentWorld();
		EquipPopup.ClearWanted();
	}

	void SetScrollerByCurrentWorld()
	{
		// Example: with 6 worlds n is 3, so world 1 scrolls to 0/3 = 0 and world 5 clamps to 3,
		// giving 1.
		int n = NanoWorld.worlds.Count - 3;
		planetsScrollRect.horizontalNormalizedPosition = Mathf.Clamp(world.no - 1, 0,n) / (float)n;
		// A negative value marks the old position as unset, so the next SweepShift captures the
		// current scroll position.
		oldHorizontalPos = -1;
	}


	/// <summary>
	/// Priority order: a world waiting to be unlocked overrides any selection, then the current
	/// world is kept, then the map's active world, then the world of the last opened map.
	/// </summary>
	public NanoWorld UpdateSelectedWorld()
	{
		NanoWorld w = master.pdata.WorldToUnlock();
		if(w != null)
		{
			if(NanoMeta.debugLogging) Debug.Log("Has world to unlock: "+w.Name());
			world = w;
		}

		if(world == null) world = master.map.activeWorld;
		if(world == null)
		{
			world = NanoWorld.WorldOfMap(master.pdata.lastOpenMapNo);
		}

		return world;
	}

	void SetSelectedWorld()
	{
		UpdateSelectedWorld();

		planetNameLabel.text = LS.ToMyUpper(world.Name());

		planetGraphics.Init(world.no);
	}

	void Refresh()
	{
		SetSelectedWorld();

		WorldIcon[] worldIcons = worldIconCollection.Create<WorldIcon>(NanoWorld.worlds.Count);

		for(int i=0; i<worldIcons.Length; i++)
		{
			NanoWorld w = NanoWorld.worlds[i];
			worldIcons[i].Init(w, world == w);
		}

		// The world pending unlock is excluded, so it shows its map nodes while the unlock
		// animation plays.
		bool showLocked = !world.IsOpen() && !(world == master.pdata.WorldToUnlock());
		mapNodesCollection.gameObject.SetActive(!showLocked);
		lockedContent.SetActive(showLocked);
		if(showLocked)
		{
			int unlockCash = Config.MetaBalance.CashFromWorldUnlock(world.no);
			unlockRewardIcon.Init(1, false, unlockCash);

			int needStars = world.starsNeededToUnlock;
			starNeedLabel.text = string.Format("{0}/{1}", master.pdata.totalStarmapStars, needStars);
			starNeedFulfilledIndicator.SetActive(master.pdata.totalStarmapStars >= needStars);

			// The tick depends on whether the last map of the entry at world.no - 1 in
			// NanoWorld.worlds has any stars.
			previousMapsWonFulfilledIndicator.SetActive(PUtils.Last(NanoWorld.worlds[world.no-1].maps).stars > 0);
		}
		else SetMapNodes();

		// Re-evaluated on every Refresh; AnimUnlockOver checks it, so a pending Invoke does
		// nothing if another world was selected meanwhile.
		unlocking = world == master.pdata.WorldToUnlock();
		worldUnlockedContent.SetActive(unlocking);
		if(unlocking)
		{
			rewardCashLabel.text = Config.MetaBalance.CashFromWorldUnlock(world.no).ToString();
			// Invoke runs on scaled time, so timeScale is set to 1 to let the three-second delay
			// actually elapse.
			Time.timeScale = 1;
			Invoke("AnimUnlockOver", 3);
		}
	}

	public void AnimUnlockOver()
	{
		if(unlocking)
		{
			master.pdata.UnlockNewWorld(master.meta.ServerTimeNow());
			master.metaHud.Refresh(false);
			Refresh();
		}
	}

	public void ResetWorld()
	{
		world = null;
	}

	void SetMapNodes()
	{
		int nodeCount = world.maps.Count;
		// The last world gets one extra node, which is initialised with a null map.
		if(world.IsLast()) nodeCount++;
		NewMapNode[] nodes = mapNodesCollection.Create<NewMapNode>(nodeCount);

		List<NanoOtherPlayer> friends = Alliance.Friends();

		// Worlds numbered beyond the array all share the last container.
		MapNodeContainer nodeContainer = nodeContainers[Mathf.Min(world.no, nodeContainers.Length-1)];

		int i;
		for(i=0; i<nodes.Length; i++)
		{
			nodes[i].Init(i < world.maps.Count ? world.maps[i] : null, true, friends);
			nodeContainer.SetNode(i, nodes[i]);
		}

		// Places left over after the created nodes are cleared.
		for(; i<nodeContainer.nodePlaces.Length; i++)
			nodeContainer.SetNode(i, null);
	}

	//////
	//////// Selection
	//////

	public void SelectWorld(NanoWorld w, bool asJump = false)
	{
		world = w;
		Refresh();
		// A jump leaves the scroll position untouched and only resets the stored old position.
		if(asJump) oldHorizontalPos = -1; // Do no update scroll.
		else SetScrollerByCurrentWorld();
	}

	public bool CanProceed(int dir)
	{
		// Positive dir moves to a lower world number and negative dir to a higher one; world 0 and
		// the last world are the respective limits.
		return (dir > 0 && world.no > 0) || (dir < 0 && !world.IsLast());
	}

	public void SweepEndReached(int dir)
	{
		if(CanProceed(dir))
		{
			if(dir < 0)
			{
				SelectWorld(NanoWorld.worlds[world.no + 1]);
				// Shifts the stored position by one world's share of the normalized range, e.g.
				// 0.25 with 5 worlds.
				oldHorizontalPos += 1f/(NanoWorld.worlds.Count-1);
			}
			else if(dir > 0)
			{
				SelectWorld(NanoWorld.worlds[world.no - 1]);
				oldHorizontalPos -= 1f/(NanoWorld.worlds.Count-1);
			}
		}
	}

	public void SweepShift(float shift)
	{
		// The position is recorded only while the stored value is negative, that is, once after
		// each reset.
		if(oldHorizontalPos < 0) oldHorizontalPos = planetsScrollRect.horizontalNormalizedPosition;
	}
}
