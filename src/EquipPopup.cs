/*
 * Single-instance popup that shows one gear part for a bot slot and lets the player equip it,
 * craft it from up to two ingredients, buy it from the shop, or see which maps drop it. ShowPart
 * recomputes every container from the owned count, whether the part is a drop and whether
 * craftingPath is empty. Ingredient clicks push the shown part onto craftingPath; breadcrumb
 * clicks trim it. animCoroutine locks clicks until StopAllAnimations, and the wanted fields let
 * ResumePrevious step back once enough of a drop is owned.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class EquipPopup : PanelWindow {
	public Text mainPartNameLabel;
	public Text mainPartDescriptionLabel;
	public NanoButton equipButton;

	public GameObject[] stepArrows;

	public GameObject ingredientAContainer;
	public GameObject ingredientBContainer;

	public Collection mainPartIconCollection;
	public Collection ingredientAIconCollection;
	public Collection ingredientBIconCollection;

	public CraftIngredientCountBox ingredientACount;
	public CraftIngredientCountBox ingredientBCount;

	public Collection[] navPartsCollections;

	public ScrollRect mapNodesScrollRect;

	public NanoButton craftButton;
	public Text craftCostLabel;

	public GameObject howToFindContainer;
	public Collection mapNodeCollection;

	public GameObject getFromShopContainer;
	public NanoButton getFromShopButton;
	public bool			showingHowToGetWithNoEquip;

	/// <summary>
	/// Delays in seconds between the stages of CraftClickedAnimation; it reads indexes 0 to 3, so
	/// the array needs at least four entries.
	/// </summary>
	public float[] craftingAnimationTimers;

	private PartIcon mainPartIcon;
	private PartIcon ingredientAIcon;
	private PartIcon ingredientBIcon;

	private NanoBotModel model;
	private int partIndex;
	private int partNo;
	private int partCount;
	private NanoPart.CraftNeed activeRecipe;
	/// <summary>
	/// Breadcrumb of parts the player drilled down from; each ingredient click appends the part
	/// being shown, so the last entry is the direct parent of the current part.
	/// </summary>
	private List<int> craftingPath;
	/// <summary>
	/// Icon copies made by CloneAndAnimateTowards, kept so DeleteAllAnimatedClones can destroy them
	/// after each animation.
	/// </summary>
	private List<GameObject> animatedClones;
	/// <summary>
	/// Drop part the player was sent to find and how many are needed; a part number of 0 means
	/// nothing is wanted. Written by ShowPart and read by HasWanted.
	/// </summary>
	[System.NonSerialized]
	public int wantedPartNo;
	[System.NonSerialized]
	public int wantedPartCount;

	public static EquipPopup instance;

	public override void Prepare() {
		instance = this;
		craftingPath = new List<int>();
		animatedClones = new List<GameObject>();
		base.Prepare();
	}

	/// <summary>
	/// Leaves warp mode first, caches the three icon components on first use, and clears the path
	/// and map list, so each activation starts from the part that GearToSlot gives for slot idx at
	/// the bot's level.
	/// </summary>
	private void InitFor(NanoBotModel bot, int idx) {
		if (master.map.inWarp) master.map.ResetActiveMap();

		if (mainPartIcon == null) {
			mainPartIcon = mainPartIconCollection.GetFirstObject<PartIcon>();
			ingredientAIcon = ingredientAIconCollection.GetFirstObject<PartIcon>();
			ingredientBIcon = ingredientBIconCollection.GetFirstObject<PartIcon>();
		}
		model = bot;
		partIndex = idx;
		craftingPath.Clear();
		mapNodeCollection.Clear();
		howToFindContainer.SetActive(false);
		master.popups.Show(PopupId.equipPopup, true);

		ShowPart(bot.GearToSlot(bot.level, idx));
	}

	private void ShowPart(int partNo) {
		this.partNo = partNo;

		mainPartIcon.Init(partNo, false, NanoPart.PartCount(partNo), false, 0, 1);
		mainPartNameLabel.text = NanoPart.Name(partNo);
		mainPartDescriptionLabel.gameObject.SetActive(craftingPath.Count == 0);
		mainPartDescriptionLabel.text = LS.ToMyUpper(NanoPart.EquipBonusName(partNo));

		var buyable = master.pdata.PartSoldByMerchant(master.meta.ServerTimeNow(), partNo);

		// Equipping is offered only at the top of the path; while drilled into ingredients, even
		// an owned part shows its craft or find options instead.
		var canBeEquipped = NanoPart.PartCount(partNo) > 0 && craftingPath.Count == 0;
		var isDrop = NanoPart.IsDrop(partNo);
		// A part either drops on maps or is crafted: drops show the map list when not equippable,
		// crafted parts show the craft button and ingredients.
		showingHowToGetWithNoEquip = !canBeEquipped && isDrop;
		equipButton.gameObject.SetActive(canBeEquipped);
		equipButton.SetHighlighted(canBeEquipped);

		howToFindContainer.SetActive(!canBeEquipped && isDrop);
		getFromShopContainer.SetActive(buyable && !canBeEquipped);
		// The shop button is highlighted only when none of the part is owned.
		getFromShopButton.SetHighlighted(buyable && NanoPart.PartCount(partNo) == 0);

		craftButton.gameObject.SetActive(!canBeEquipped && !isDrop);
		craftButton.SetHighlighted(NanoPart.CanBeCraftedRightNow(partNo));
		craftCostLabel.text = Config.MetaBalance.CraftCost(partNo).ToString();

		ingredientAContainer.SetActive(!isDrop && !canBeEquipped);
		ingredientBContainer.SetActive(!isDrop && !canBeEquipped);

		if (showingHowToGetWithNoEquip) {
			wantedPartNo = this.partNo;
			// The needed count comes from the recipe shown last, which is the parent's recipe when
			// this drop was reached by clicking an ingredient; e.g. a parent needing 3 of it sets
			// wantedPartCount to 3. Otherwise one is wanted.
			if (activeRecipe.partNoA == partNo) 
				wantedPartCount = activeRecipe.partCountA;
			else if (activeRecipe.partNoB == partNo) 
				wantedPartCount = activeRecipe.partCountB;
			else 
				wantedPartCount = 1;
			mapNodeCollection.Clear();
			var focusedNodeIndex = -1;
			// Lists each map between the last training map and lastMapNo (exclusive) whose common
			// or rare drop is this part, in map order. focusedNodeIndex starts at -1 and counts
			// listed maps up to lastOpenMapNo, so with the open maps listed first it ends at the
			// index of the last open one.
			for (var i = NanoWorld.lastTrainingMapNo + 1; i < NanoWorld.lastMapNo; i++) {
				if (partNo == NanoPart.CommonDrop(i) || partNo == NanoPart.RareDrop(i)) {
					var map = NanoWorld.FindMapByNo(i);
					mapNodeCollection.GetNewObject<NewMapNode>().Init(map, true, null);
					if (i <= master.pdata.lastOpenMapNo) focusedNodeIndex++;
				}
			}
			var count = mapNodeCollection.GetCount();
			// Scrolls so the focused node sits about one slot from the left; e.g. focused 3 of 6
			// nodes gives 2/6. With no matching maps the view stays at the start.
			mapNodesScrollRect.horizontalNormalizedPosition = Mathf.Clamp(focusedNodeIndex - 1, 0, count) / (float)Mathf.Max(count, 1);
		}
		else {
			wantedPartNo = 0;
			// Only a non-drop part that cannot be equipped loads its recipe; it also becomes
			// activeRecipe, which a later drop ingredient uses for its wanted count.
			if (!canBeEquipped) {
				var recipe = NanoPart.Recipe(partNo);
				activeRecipe = recipe;
				ingredientAIcon.Init(recipe.partNoA);
				ingredientACount.Init(NanoPart.PartCount(recipe.partNoA), recipe.partCountA);
				// Ingredient B stays hidden when the recipe needs none of it.
				ingredientBContainer.SetActive(recipe.partCountB > 0);
				if (recipe.partCountB > 0) {
					ingredientBIcon.Init(recipe.partNoB);
					ingredientBCount.Init(NanoPart.PartCount(recipe.partNoB), recipe.partCountB);
				}
			}
		}
		UpdatePathNavigationIcons();
	}

	/// <summary>
	/// Calls UsePart on the shown part, equips it into the slot capped by the max bot level, then
	/// closes. An elite bot receiving a skill-type part goes to the skills popup; otherwise the
	/// inventory and its details refresh.
	/// </summary>
	public void EquipClicked() {
		if (!master.popups.IsActive(PopupId.equipPopup)) 
			return;
		if (NanoPart.PartCount(partNo) > 0) {
			NanoPart.UsePart(partNo);
			model.Equip(partIndex, partNo, master.pdata.MaxBotLevel());
			master.pdata.UpdateBotFlags();
			master.pdata.PartEquipped();
			master.popups.Pop(PopupId.equipPopup);
			AnalyticsHub.TrackEquip(partNo, (int)Inventory.instance.selected.btype, Inventory.instance.selected.level);
			if (model.Elite() && NanoPart.BonusClass(partNo) == NanoPart.Bonus.skill) {
				SkillsPopup.ActivateAfterEquip(model, partNo, partIndex);
			}
			else {
				Inventory.instance.Refresh();
				Inventory.instance.details.PartEquipped(partNo, partIndex);
			}
		}
	}

	/// <summary>
	/// Marks the inventory to reopen this popup when it is next shown, then opens the shop passing
	/// the inventory page.
	/// </summary>
	public void GetFromShopClicked() {
		Inventory.instance.PrepareForReturn(true);
		ShopWindow.Activate(PopupId.inventory);
	}

	/// <summary>
	/// Example: cost 500 with 350 cash gives missingCash 150, so the out-of-cash popup gets 150,
	/// its token price and CraftClicked itself as callback. With enough cash the cost is spent, the
	/// part crafted and the craft animation started, which locks further clicks.
	/// </summary>
	public void CraftClicked() {
		if (!master.popups.IsActive(PopupId.equipPopup)) 
			return;
		if (animCoroutine != null) 
			return;

		if (NanoPart.CanBeCraftedRightNow(partNo)) {
			int cost = Config.MetaBalance.CraftCost(partNo);
			int missingCash = cost - master.pdata.cash;
			if (NanoMeta.debugLogging) Debug.Log("Crafting " + partNo + " with missing cash " + missingCash);
			if (missingCash > 0) {
				OutOfCashPopup.instance.Activate(missingCash, Config.MetaBalance.TokenCostOfMissingCash(missingCash, master.pdata.lastOpenMapNo), AnalyticsHub.SINK_MISSING_CASH_CRAFT, CraftClicked);
			}
			else {
				master.pdata.UseCash(cost);
				AnalyticsHub.TrackCashUse(AnalyticsHub.SINK_CRAFT, cost, master.pdata.usedTokensForCash);
				NanoPart.Craft(partNo);
				Inventory.instance.details.InitGear();
				animCoroutine = CraftClickedAnimation();
				StartCoroutine(animCoroutine);
			}
		}
		else {
			GenericPopup.instance.Activate(LS.Get("w.cantcraft.title.main"), LS.Get("w.cantcraft.text.main"));
		}
	}

	/// <summary>
	/// The main icon only explains how to equip, find or craft it. An ingredient icon pushes the
	/// shown part onto the path and moves to that ingredient. A breadcrumb icon trims the path back
	/// to itself.
	/// </summary>
	public void CraftPartClicked(PartIcon icon) {
		if (animCoroutine != null) 
			return;
		if (!master.popups.IsActive(PopupId.equipPopup)) 
			return;

		if (icon == mainPartIcon) {
			var canBeEquipped = NanoPart.PartCount(partNo) > 0 && craftingPath.Count == 0;
			var isDrop = NanoPart.IsDrop(partNo);
			if (canBeEquipped) {
				GenericPopup.instance.Activate(LS.Get("w.howtoequip.title.main"), LS.Get("w.howtoequip.text.main"));
			}
			else if (isDrop) {
				GenericPopup.instance.Activate(LS.Get("w.howtofind.title.main"), LS.Get("w.howtofind.text.main"));
			}
			else {
				GenericPopup.instance.Activate(LS.Get("w.howtocraft.title.main"), LS.Get("w.howtocraft.text.main"));
			}
		}
		else {
			var index = craftingPath.IndexOf(icon.partId);
			if (icon == ingredientAIcon) {
				craftingPath.Add(this.partNo);
				animCoroutine = PartClickedAnimation(icon, false);
				StartCoroutine(animCoroutine);
			}
			else if (icon == ingredientBIcon) {
				craftingPath.Add(this.partNo);
				animCoroutine = PartClickedAnimation(icon, false);
				StartCoroutine(animCoroutine);
			}
			else if (index != -1) {
				// Example: path [10, 20, 30] and clicking the breadcrumb for 20 gives index 1,
				// removes 20 and 30, leaves [10], and the animation then shows part 20.
				craftingPath.RemoveRange(index, craftingPath.Count - index);
				animCoroutine = PartClickedAnimation(icon, true);
				StartCoroutine(animCoroutine);
			}
		}
	}

	IEnumerator animCoroutine;
	/// <summary>
	/// Flies a copy of the clicked icon into the main slot and, on a forward step, moves the main
	/// icon and each breadcrumb one slot along. Real icons hide for the 0.6 s flight, then ShowPart
	/// loads the new part, ingredients grow from 0.05 scale over 0.4 s, and StopAllAnimations
	/// releases the click lock.
	/// </summary>
	IEnumerator PartClickedAnimation(PartIcon icon, bool fromNavPath) {
		CloneAndAnimateTowards(icon, mainPartIcon.GetComponent<RectTransform>());
		if (!fromNavPath) {
			var firstNav = this.navPartsCollections[0].GetFirstObject<RectTransform>();
			this.CloneAndAnimateTowards(this.mainPartIcon, firstNav);
			var i = 0;
			// The last breadcrumb slot has no next slot to move into, so shifting stops before it.
			while (i < craftingPath.Count && i + 1 < this.navPartsCollections.Length) { 
				var origin = this.navPartsCollections[i].GetFirstObject<PartIcon>();
				var target = this.navPartsCollections[i + 1].GetFirstObject<RectTransform>();
				this.CloneAndAnimateTowards(origin, target);
				origin.gameObject.SetActive(false);
				i++;
			}
		}
		icon.gameObject.SetActive(false);
		ingredientAIcon.gameObject.SetActive(false);
		ingredientBIcon.gameObject.SetActive(false);
		mainPartIcon.gameObject.SetActive(false);

		yield return new WaitForSeconds(0.6f);
		icon.gameObject.SetActive(true);
		ingredientAIcon.gameObject.SetActive(true);
		ingredientBIcon.gameObject.SetActive(true);
		mainPartIcon.gameObject.SetActive(true);
		ingredientAIcon.transform.localScale = Vector3.one * 0.05f;
		ingredientBIcon.transform.localScale = Vector3.one * 0.05f;
		iTween.ScaleTo(ingredientAIcon.gameObject, Vector3.one, 0.4f);
		iTween.ScaleTo(ingredientBIcon.gameObject, Vector3.one, 0.4f);

		DeleteAllAnimatedClones();
		ShowPart(icon.partId);

		yield return new WaitForSeconds(0.4f);
		StopAllAnimations();
	}

	/// <summary>
	/// Stages are ingredient level-up effects, ingredients flying into the main icon, the main
	/// icon's equip effect, then a count punch. Each stage waits its craftingAnimationTimers entry
	/// before the ingredients reappear and ShowPart reloads the same part.
	/// </summary>
	IEnumerator CraftClickedAnimation() {
		ingredientAIcon.PlayLevelUpAnimation();
		if (ingredientBContainer.activeSelf) ingredientBIcon.PlayLevelUpAnimation();

		yield return new WaitForSeconds(craftingAnimationTimers[0]);

		CloneAndAnimateTowards(ingredientAIcon, mainPartIcon.GetComponent<RectTransform>());
		ingredientAIcon.gameObject.SetActive(false);
		if (ingredientBContainer.activeSelf) {
			CloneAndAnimateTowards(ingredientBIcon, mainPartIcon.GetComponent<RectTransform>());
			ingredientBIcon.gameObject.SetActive(false);
		}

		yield return new WaitForSeconds(craftingAnimationTimers[1]);

		mainPartIcon.PlayEquipAnimation(false);

		yield return new WaitForSeconds(craftingAnimationTimers[2]);

		// The count is read after NanoPart.Craft has already run, so the punch shows the new
		// total.
		mainPartIcon.UpdateCountAndPunch(NanoPart.PartCount(mainPartIcon.partId));

		yield return new WaitForSeconds(craftingAnimationTimers[3]);

		ingredientAIcon.gameObject.SetActive(true);
		ingredientBIcon.gameObject.SetActive(true);
		ingredientAIcon.transform.localScale = Vector3.one * 0.05f;
		ingredientBIcon.transform.localScale = Vector3.one * 0.05f;
		iTween.ScaleTo(ingredientAIcon.gameObject, Vector3.one, 0.4f);
		iTween.ScaleTo(ingredientBIcon.gameObject, Vector3.one, 0.4f);

		DeleteAllAnimatedClones();
		ShowPart(mainPartIcon.partId);

		yield return new WaitForSeconds(0.4f);
		StopAllAnimations();
	}

	/// <summary>
	/// Also called on deactivation, so an interrupted animation still leaves icons visible at full
	/// scale with no clones, and clearing animCoroutine reopens clicks.
	/// </summary>
	void StopAllAnimations() {
		if (animCoroutine != null) StopCoroutine(animCoroutine);
		animCoroutine = null;
		ingredientAIcon.gameObject.SetActive(true);
		ingredientBIcon.gameObject.SetActive(true);
		ingredientAIcon.transform.localScale = Vector3.one;
		ingredientBIcon.transform.localScale = Vector3.one;
		mainPartIcon.gameObject.SetActive(true);

		DeleteAllAnimatedClones();
	}

	void DeleteAllAnimatedClones() {
		// Walking backwards means each RemoveAt takes the last entry, so no unvisited index
		// shifts.
		for (var i = animatedClones.Count - 1; i >= 0; i--) {
			Destroy(animatedClones[i]);
			animatedClones.RemoveAt(i);
		}
	}

	/// <summary>
	/// Scale is the ratio of the two rects' left-edge world heights; e.g. a 100-unit origin heading
	/// to a 50-unit target ends at 0.5 scale. The copy ignores raycasts so it cannot catch clicks,
	/// and both tweens last the 0.6 s that PartClickedAnimation waits.
	/// </summary>
	void CloneAndAnimateTowards(PartIcon origin, RectTransform target) {
		var iclone = PUtils.ExactCopy(origin);
		iclone.canvasGroup.interactable = false;
		iclone.canvasGroup.blocksRaycasts = false;
		var rclone = iclone.GetComponent<RectTransform>();
		var originCorners = new Vector3[4];
		var targetCorners = new Vector3[4];
		rclone.GetWorldCorners(originCorners);
		target.GetWorldCorners(targetCorners);
		var originSize = Vector3.Distance(originCorners[1], originCorners[0]);
		var targetSize = Vector3.Distance(targetCorners[1], targetCorners[0]);
		iTween.Stop(rclone.gameObject);
		iTween.ScaleTo(rclone.gameObject, iTween.Hash("scale", Vector3.one * targetSize / originSize, "time", 0.6f, "easetype", iTween.EaseType.easeInOutCubic));
		iTween.MoveTo(rclone.gameObject, iTween.Hash("position", target.position, "time", 0.6f, "easetype", iTween.EaseType.easeInOutCubic, "oncomplete", "AnimationCompleted", "oncompletetarget", gameObject, "oncompleteparams", rclone.gameObject));
		animatedClones.Add(rclone.gameObject);
	}

	/// <summary>
	/// Slot 0 shows the newest breadcrumb, slot 1 the one before, and so on; slots beyond the path
	/// length hide. Arrow i shows only with at least i + 2 breadcrumbs, e.g. a path of 2 shows
	/// arrow 0 alone.
	/// </summary>
	private void UpdatePathNavigationIcons() {
		for (var i = 0; i < this.navPartsCollections.Length; i++) {
			var icon = this.navPartsCollections[i].GetFirstObject<PartIcon>();
			icon.gameObject.SetActive(i < this.craftingPath.Count);
			if (i < this.craftingPath.Count) {
				icon.Init(this.craftingPath[this.craftingPath.Count - 1 - i], false, 0, false, 1, 1);
			}
		}
		for (var i = 0; i < this.stepArrows.Length; i++) {
			this.stepArrows[i].SetActive(this.craftingPath.Count >= (i + 2));
		}
	}

	public static void Activate(NanoBotModel bot, int idx) {
		instance.InitFor(bot, idx);
	}

	protected override void Deactivated() {
		StopAllAnimations();
	}

	/// <summary>
	/// Reopens only for the bot last shown; fields from InitFor are kept, so the path survives a
	/// trip to the shop or a map.
	/// </summary>
	public static void ResumePrevious(NanoBotModel selected) {
		if (selected == instance.model) {
			instance.DoResume();
			instance.master.popups.Show(PopupId.equipPopup, true);
		}
	}

	private void DoResume() {
		// When the player was sent to find a drop and now owns enough, the popup steps back to the
		// part whose recipe needed it.
		if (NanoPart.IsDrop(partNo) && this.HasWanted() && this.craftingPath.Count > 0) {
			this.partNo = this.craftingPath.Last();
			this.craftingPath.Pop();
		}
		ShowPart(partNo);
	}

	/// <summary>
	/// True when a part is wanted and the owned count meets the needed count; e.g. wanting 3 with 3
	/// owned returns true.
	/// </summary>
	public bool HasWanted() {
		Debug.Log("-- testing 'has wanted': " + wantedPartNo + "/" + wantedPartCount + " vs " + NanoPart.PartCount(wantedPartNo));
		return wantedPartNo > 0 && NanoPart.PartCount(wantedPartNo) >= this.wantedPartCount;
	}

	/// <summary>
	/// Only the part number is cleared; HasWanted returns false while it is 0, whatever the count.
	/// </summary>
	public static void ClearWanted() {
		instance.wantedPartNo = 0;
	}
}
