/*
 * Draws one node of the star map: its number, stars, lock and status badges, and a rotating label
 * of the aliases whose last open map is this one. Init caches the main loop, picks every visible
 * piece and decides whether clicks do anything. Until Init runs the node ignores clicks, because
 * clickable starts false. A click shows a locked or end-of-game tip, or loads the node's map.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewMapNode : MonoBehaviour
{
	public Text numberLabel;
	public GameObject starsContainer;
	public GameObject[] stars;
	public GameObject playable;
	public GameObject lastOpen;
	public GameObject lastSelection;
	public GameObject locked;
	public GameObject passedTrainingContent;
	public GameObject endOfTheGameContent;
	public GameObject allStarsGainedContent;
	public Text otherPlayerLabels;

	NanoMainLoop master;
	bool clickable;
	List<NanoOtherPlayer> otherPlayers;
	int mapNo;
	int nameIndex;

	public NanoLevelMap lmap { get; private set; }

	/// <summary>
	/// Cycles the alias label and reschedules itself every two to three seconds. Once the index
	/// runs past the list, the own alias comes first (index -1) if this is the last open map and
	/// the alias passes BadAlias; otherwise the list restarts at 0. Example with two friends on the
	/// own map: own alias, friend 0, friend 1, then own alias again.
	/// </summary>
	void SwapToNextName()
	{
		if (otherPlayers == null || nameIndex >= otherPlayers.Count)
		{
			if (mapNo == master.pdata.lastOpenMapNo && !master.meta.BadAlias())
			{
				nameIndex = -1;
				otherPlayerLabels.text = master.meta.playerAlias;
			}
			else if (otherPlayers != null && otherPlayers.Count > 0)
			{
				nameIndex = 0;
				otherPlayerLabels.text = otherPlayers[nameIndex].alias;
			}
			else
			{
				otherPlayerLabels.text = string.Empty;
			}
		}
		else
		{
			otherPlayerLabels.text = otherPlayers[nameIndex].alias;
		}
		nameIndex++;

		Invoke("SwapToNextName", Random.Range(2f, 3f));
	}

	public void Init(NanoLevelMap lmap, bool clickable, List<NanoOtherPlayer> friends, bool inEquipPopup = false)
	{
		master = NanoMainLoop.instance;

		this.lmap = lmap;
		bool training = lmap != null && lmap.IsTraining();
		bool noMap = lmap == null;
		bool hasMap = !noMap;
		bool special = !noMap && lmap.IsSpecial();
		bool warpVisit = master.map.inWarp;
		bool showStars = !training && !warpVisit && !noMap;

		otherPlayerLabels.text = string.Empty;
		// A null map stands for the node after the last real map, so its number is one past
		// NanoWorld.lastMapNo.
		if (noMap)
		{
			mapNo = NanoWorld.lastMapNo + 1;
			numberLabel.text = "?";
			for (int i = 0; i < stars.Length; i++)
			{
				stars[i].SetActive(false);
			}
		}
		else
		{
			mapNo = lmap.no;
			numberLabel.text = warpVisit ? (master.pdata.warpMapsWonThisTime + 1).ToString() : mapNo.ToString();
			if (showStars)
			{
				for (int i = 0; i < stars.Length; i++)
				{
					stars[i].SetActive(i < lmap.stars);
				}
			}
		}

		// Special maps never lock, and any other node past the last open map does. A null-map node
		// shows end-of-game content only when it is not locked.
		bool showLocked = !special && mapNo > master.pdata.lastOpenMapNo;
		starsContainer.SetActive(showStars);
		passedTrainingContent.SetActive(training && lmap.no < master.pdata.lastOpenMapNo);
		endOfTheGameContent.SetActive(noMap && !showLocked);
		allStarsGainedContent.SetActive(hasMap && !warpVisit && lmap.stars == 3);

		locked.SetActive(showLocked);
		playable.SetActive(hasMap && !showLocked && !noMap);
		lastOpen.SetActive(clickable && mapNo == master.pdata.lastOpenMapNo && !inEquipPopup);
		lastSelection.SetActive(clickable && !master.map.inWarp && master.map.activeMap != null && mapNo == master.map.activeMap.no);

		this.clickable = clickable;
		// Stops the pending alias swap, so repeated Init calls do not stack several cycles.
		CancelInvoke();
		if (clickable && !special && friends != null)
		{
			if (otherPlayers != null)
			{
				otherPlayers.Clear();
			}
			for (int i = 0; i < friends.Count; i++)
			{
				NanoOtherPlayer friend = friends[i];
				if (friend.lastOpenMapNo == mapNo)
				{
					if (otherPlayers == null)
					{
						otherPlayers = new List<NanoOtherPlayer>();
					}
					otherPlayers.Add(friend);
				}
			}
			SwapToNextName();
		}
	}

	public void MapNodeClicked()
	{
		if (!clickable)
		{
			return;
		}

		master.nanoAudio.ButtonClicked();

		// A null-map node shows the end-game tip once the last open map is beyond the final map,
		// and the locked tip otherwise.
		if (lmap == null)
		{
			if (master.pdata.lastOpenMapNo > NanoWorld.lastMapNo)
			{
				master.infoOverlay.InitForTip(gameObject, LS.Get("w.starmap.text.endgame"));
			}
			else
			{
				master.infoOverlay.InitForTip(gameObject, LS.Get("w.starmap.text.locked_map"));
			}
		}
		else if (!lmap.IsSpecial() && lmap.no > master.pdata.lastOpenMapNo)
		{
			master.infoOverlay.InitForTip(gameObject, LS.Get("w.starmap.text.locked_map"));
		}
		else
		{
			if (master.popups.IsActive(PopupId.equipPopup))
			{
				Inventory.instance.PrepareForReturn(true);
				PlanningWindow.PrepareForReturn(PopupId.inventory);
			}
			master.map.LoadMap(lmap);
		}
	}

	public void UpcomingUnlockClick()
	{
		master.nanoAudio.ButtonClicked(true);
	}
}
