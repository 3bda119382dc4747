/*
 * Draws a bot's icon slot, used in inventory, planning, loot and summary screens and in battle,
 * and routes clicks by which popup is active. The Init variants store display flags and call
 * UpdateIcon, which derives the shown level, evolve sprite, role icon, alert badges and warp
 * damage from the model; empty or locked slots show outlines instead. OnPointerClick checks its
 * cases in a fixed order (locked, subtitled parent, summary, planning, inventory, loot, then a
 * running map), and the first match handles the click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InventoryIcon : MonoBehaviour, IPointerClickHandler {
	public Color playerColor;
	public Color enemyColor;
	public Text emptySlotLabel;
	public Image lockedSlot;
	public Image emptySlot;
	public Image activeIcon;
	public GameObject selectedContainer;
	public Text levelLabel;
	public GameObject lockedIcon;
	public SmallItemImage classIcon;
	public GameObject grayedOut;
	public Sprite[] evolveLevels;
	public Image evolveLevelImage;
	public Sprite[] backgrounds;
	public Sprite enemyBackground;
	public Sprite enemyHandicapBackground;
	public Sprite[] slotOutlines;
	public Image selectedAnimImage;
	public Sprite[] selectedAnimBGs;


	public SmallItemImage image;
	public GameObject freshPossibilityContent;
	public GameObject upgradeAvailableContent;
	public GameObject newItemAlertContainer;
	public GameObject warpDamageContent;
	public GameObject warpTotallyDamaged;
	public GameObject warpDamageBar;
	public Image warpDamageFill;
	float timeClicked;
	NanoMainLoop master;

	public IconCooldown iconCoolDown;

	public NanoBotModel item { get; private set; }
	public bool locked { get; private set; }
	public bool isAttack { get; private set; }
	public int skillIndex { get; private set; }

	bool ingame;
	bool enemy;
	bool warp;
	bool withUpdateIcons;
	bool isSelectedForBattle;
	int forcedLevel;
	bool hiliteRole;
	SubtitledItem subParent;

	/// <summary>
	/// Shared by the item and slot inits to clear the gray-out and selection left over from earlier
	/// use of the same icon.
	/// </summary>
	void SharedInit() {
		grayedOut.SetActive(false);
		SetSelected(false);
	}
	public void InitForSubtitled(NanoBotModel model, bool warp, SubtitledItem parent) {
		subParent = parent;
		Init(model, warp:warp);
	}
	public void InitForInventory(NanoBotModel model) {
		withUpdateIcons = true;
		Init(model, warp:warp);
	}
	public void InitAsIngameIcon(NanoBotModel model, bool isAttack) {
		if (model == NanoBotModel.none) {
			InitAsBotSlot(true);
		} else {
			Init(model, isAttack:isAttack);
		}
	}
	public void InitAsBot(NanoBotModel model, bool enemy = false, bool hiliteRole = false) {
		this.hiliteRole = hiliteRole;
		Init(model, enemy:enemy);
	}
	/// <summary>
	/// Enemy icons use one background, while player icons use the first background and selection
	/// sprite. A skill index above 0 shows a skill image instead of the bot, and a forcedLevel
	/// above 0 replaces the model's level in UpdateIcon.
	/// </summary>
	public void Init(NanoBotModel model, bool enemy = false, bool isAttack = false, bool warp = false, int skillIndex = 0, int forcedLevel = 0) {
		master = NanoMainLoop.instance;
		this.forcedLevel = forcedLevel;
		this.enemy = enemy;
		this.warp = warp;
		this.item = model;
		this.isAttack = isAttack;
		this.skillIndex = skillIndex;
		if (enemy) activeIcon.sprite = enemyBackground;
		else {
			activeIcon.sprite = backgrounds[0];
			selectedAnimImage.sprite = selectedAnimBGs[0];
		}
		this.locked = false;
		SharedInit();
		UpdateIcon();
	}
	/// <summary>
	/// An empty slot: when locked it shows the locked outline, otherwise the empty outline labeled
	/// drag for a drop target and fill otherwise.
	/// </summary>
	public void InitAsBotSlot(bool locked, bool dragTarget = false) {
		master = NanoMainLoop.instance;
		item = null;
		this.locked = locked;
		lockedSlot.sprite = emptySlot.sprite = slotOutlines[0];
		emptySlotLabel.text = LS.ToMyUpper(LS.Get(dragTarget ? "ui.generic.drag" : "ui.generic.fill"));
		SharedInit();
		UpdateIcon();
	}
	/// <summary>
	/// Lets the reward animation show the new level once the XP bar fills.
	/// </summary>
	public void UpdateForcedLevel(int level) {
		this.forcedLevel = level;
		UpdateIcon();
	}
	public void UpdateIcon() {
		lockedSlot.gameObject.SetActive(item == null && locked);
		emptySlot.gameObject.SetActive(item == null && !locked);
		bool allowWarpInfo = false;
		bool isClassVisible = false;
		int evolveIndex = 0;
		int modelLevelToShow = 0;
		if (item == null) evolveIndex = 0; else {
			if (skillIndex > 0) image.InitAsSkill(item, skillIndex);
			else image.InitAsBot(item, isAttack:isAttack, color:(enemy ? enemyColor : playerColor), forced:enemy);
			modelLevelToShow = enemy ? item.enemyLevel : item.level;
			// A forced level takes priority over the model's level, so 3 is shown even when the
			// model is already at 4.
			if (forcedLevel > 0) {
				Debug.Log("Using forced level " + forcedLevel + " for " + item.Name());
				modelLevelToShow = forcedLevel;
			}
			bool hasAlert = false;
			bool hasUpgrade = false;
			if (item.Elite()) {
				// Only the plain bot view of an elite shows its role icon; the attack and skill
				// views hide it.
				isClassVisible = (!isAttack) && skillIndex == 0;
				if (isClassVisible) {
					classIcon.InitAsHeroRole(item.heroRole);
					classIcon.image.color = hiliteRole ? master.styles.goodTitanRoleIcon : Color.white;
				}
			}
			if (modelLevelToShow > 0) {
				// The evolve sprite index is the level capped at the last sprite, so level 7 with
				// 5 sprites uses index 4; level 0 keeps index 0 and shows the lock icon.
				evolveIndex = Mathf.Min(modelLevelToShow, evolveLevels.Length - 1);
				// The label then shows a skill level instead of the bot level, while the evolve
				// frame above still follows the bot level.
				if (isAttack) modelLevelToShow = item.HeroSkillLevel(enemy, 0);
				else if (skillIndex > 0) modelLevelToShow = item.HeroSkillLevel(enemy, skillIndex);
				hasAlert = !enemy && item.NeedAlert(master.pdata.MaxBotLevel());
				hasUpgrade = !enemy && (item.metaEquips > 0 || item.metaSkillUpgrades > 0);
				if (warp) {
					if (! item.CanBeUsedInWarp()) {
						warpTotallyDamaged.SetActive(true);
						warpDamageBar.SetActive(false);
						allowWarpInfo = true;
					} else {
						warpTotallyDamaged.SetActive(false);
						warpDamageBar.SetActive(true);
						// The bar shows remaining health, so 30 damage out of a full 100 fills it
						// to 0.7.
						warpDamageFill.fillAmount = 1f - (float)item.warpDamage / (float)Config.MetaBalance.warpFullDamage;
						allowWarpInfo = true;
					}
				}
			}
			evolveLevelImage.sprite = evolveLevels[evolveIndex];

			levelLabel.text = modelLevelToShow > 0 ? modelLevelToShow.ToString() : string.Empty;
			lockedIcon.SetActive(modelLevelToShow == 0);
			newItemAlertContainer.SetActive(item.isJustUnlocked);
			// The new-item alert takes priority: while an item is just unlocked, both upgrade
			// badges stay hidden, and they appear only on icons set up through InitForInventory.
			freshPossibilityContent.SetActive(withUpdateIcons && hasAlert && !item.isJustUnlocked);
			upgradeAvailableContent.SetActive(withUpdateIcons && hasUpgrade && !item.isJustUnlocked);
		}

		classIcon.gameObject.SetActive(isClassVisible);
		activeIcon.gameObject.SetActive(item != null && !(modelLevelToShow < 0));
		warpDamageContent.SetActive(allowWarpInfo);
	}
	public void SetSelected(bool selected) {
		selectedContainer.SetActive(selected);
	}

	public void OnPointerClick (PointerEventData data) {
		if (locked) {
			master.nanoAudio.ButtonClicked(uselessClick:true);
		} else if (subParent != null) {
			subParent.Clicked();
		} else if (master.popups.IsActive(PopupId.summary)) {
			if (skillIndex > 0 || isAttack) {
				master.infoOverlay.InitForSkill(image.gameObject, item, skillIndex, enemy, false);
			} else {
				PopupId returnPopupId = PopupId.mainMenu;
				// Closing inventory returns to the shop or planning screen when one of them is
				// open underneath, and otherwise to the main menu.
				if (master.popups.ActiveOnStack(PopupId.shop)) {
					if (ShopWindow.instance.returnPopupId == PopupId.mainMenu)
						returnPopupId = PopupId.shop;
				} else if (master.popups.ActiveOnStack(PopupId.gamePlanning)) {
					master.map.TurnOff();
					if (PlanningWindow.instance.returnPopupId != PopupId.inventory)
						returnPopupId = PopupId.gamePlanning;
				}
				if (LootWindow.instance.awarding) LootWindow.instance.AllDone();
				Inventory.instance.Activate(returnPopupId, false, item);
			}
			master.nanoAudio.ButtonClicked(uselessClick:false);
		} else if (master.popups.IsActive(PopupId.gamePlanning) && master.map.InPlanning()) {
			if (enemy) {
				SummaryPopup.instance.ActivateForModel(item, item.enemyLevel, true, true, null, gameObject);
			} else if (item == null) {
				PickItemPopup.instance.Activate(null, warp, gameObject);
			} else {
				PickItemPopup.instance.Activate(item, warp, gameObject);
			}
			master.nanoAudio.ButtonClicked(uselessClick:false);
		} else if (master.popups.IsActive(PopupId.inventory)) {
			Inventory.instance.SelectItem(item);
			master.nanoAudio.ButtonClicked(uselessClick:false);
		} else if (master.popups.IsActive(PopupId.loot)) {
			// During the tutorial or on the training world's last map, clicks go to the audio as
			// useless and never reach the loot window.
			bool tutorial = master.pdata.InTutorial() || master.pdata.lastOpenMapNo == PUtils.Last(NanoWorld.TrainingWorld().maps).no;
			master.nanoAudio.ButtonClicked(uselessClick:tutorial);
			if (!tutorial) {
				LootWindow.instance.BotClicked(this.item);
			} else {
				if (NanoMeta.debugLogging) Debug.Log("Ignore click of HeroRewardIcon because of tutorial");
			}
		} else if (!master.map.AboutToStart() && master.map.Running() && !iconCoolDown.isDisabled) {
			if (NanoMeta.debugLogging) Debug.Log("ingame click of item " + item + " of level " + item.level);
			if (item.level > 0) master.map.StartEffectTargeting(item);
		}
	}
	public void SetGrayedOut(bool isGray) {
		grayedOut.SetActive(isGray);
	}
	/// <summary>
	/// The component is added only once and re-initialized on later calls, so calling again changes
	/// the index or callback.
	/// </summary>
	public void MakeDraggable(ScrollRect scrollRect = null, int index = -1, System.Action<int> startDragAction = null) {
		var draggable = gameObject.GetComponent<Draggable>();
		if (draggable == null) draggable = gameObject.AddComponent<Draggable>();
		draggable.Init(scrollRect, index, startDragAction);
	}
	public void MakeUndraggable() {
		var draggable = gameObject.GetComponent<Draggable>();
		if (draggable != null) draggable.DontStartDragAnymore();
	}
	public void MakeDroppable(int index, System.Action<int, NanoBotModel> droppedAction) {
		var droppable = gameObject.GetComponent<Droppable>();
		if (droppable == null) droppable = gameObject.AddComponent<Droppable>();
		droppable.Init(index, droppedAction);
	}
}
