/*
 * Fills the inventory detail panel for one bot model and handles its buttons. Init must run first,
 * because it stores the model and the main loop that every other method uses. Init decides between
 * a locked view that shows piece progress and an unlocked view that shows level, gear slots and
 * upgrade state. InitGear builds the gear icons. Upgrading runs on timers: UpgradeClicked starts
 * an animation, DoRaiseLevel applies the level change after a delay, and CheckLevelUp may then
 * open the player level popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryItemDetails : MonoBehaviour
{
	public Text nameLabel;
	public GameObject infoButton;
	public GameObject partsParent;
	public GameObject[] partContainers;
	public PartIcon partIconPrefab;
	public NanoButton skillsButton;
	public GameObject skillAlertIndicator;
	public GameObject skillsToUpgradeIndicator;
	public NanoButton upgradeButton;
	public Text upgradeButtonLabel;
	public GameObject lockedItemContainer;
	public Text lockedLabel;
	public GameObject pieceHint;
	public GameObject getFromShopContainer;
	public Text xpLevelLabel;
	public Image[] evolveLevelImages;
	public Sprite[] evolveLevelSprites;
	public Animator partsAnimator;
	NanoBotModel model;
	int lvl;
	/// <summary>
	/// Created lazily by InitGear on first use, then reused each time the panel is shown again.
	/// </summary>
	PartIcon[] partIcons;
	NanoMainLoop master;

	/// <summary>
	/// Sets every widget from the model; the model's level decides the layout.
	/// </summary>
	public void Init(NanoBotModel model)
	{
		master = NanoMainLoop.instance;

		this.model = model;
		// A level below 1 means the bot is not yet unlocked.
		lvl = model.level;
		nameLabel.text = LS.ToMyUpper(model.LongName(false));
		lockedItemContainer.SetActive(lvl < 1);
		infoButton.SetActive(true);
		skillsButton.gameObject.SetActive(model.Elite());
		var showUpgradeButton = lvl > 0 && model.CanTheoreticallyRaiseLevel();
		// Gear slots appear for unlocked bots that are elite or still below the configured maximum
		// bot level.
		var showGears = lvl > 0 && (model.Elite() || model.level < Config.MetaBalance.maxBotLevel);
		upgradeButton.gameObject.SetActive(showUpgradeButton);
		partsParent.SetActive(showGears);
		HeroInventory.instance.ShowHero(model, false);
	

		// A locked bot shows its piece count, and either a shop link (when a merchant currently
		// sells its pieces) or a hint, never both.
		if (lvl < 1)
		{
			var showGetFromShop = master.pdata.BotPieceSoldByMerchant(master.meta.ServerTimeNow(), model);
			getFromShopContainer.SetActive(showGetFromShop);
			pieceHint.SetActive(!showGetFromShop);
			lockedLabel.text = LS.ToMyUpper(LS.Format("w.inventory.text.has_X_pieces", model.pieces, model.piecesNeeded));
			xpLevelLabel.text = string.Empty;
		}
		else
		{
			xpLevelLabel.text = lvl.ToString();
			if (showGears)
				InitGear();
		}

		// The level is clamped into the sprite array range, so with 5 sprites a level-7 bot uses
		// sprite index 4 and level 0 uses index 0.
		foreach (Image img in evolveLevelImages)
		{
			img.sprite = evolveLevelSprites[Mathf.Clamp(lvl, 0, evolveLevelSprites.Length - 1)];
		}

		skillAlertIndicator.SetActive(model.metaSkillUpgrades > 0);
		skillsToUpgradeIndicator.SetActive(false);
		model.isJustUnlocked = false;
		// The inventory icons are refreshed only when the model reports that an equip flag was
		// cleared.
		if (model.ResetEquipFlag())
			Inventory.instance.RefreshIcons();
	}

	/// <summary>
	/// Needs the model set by Init; partContainers must hold at least NanoBotModel.PARTS entries.
	/// </summary>
	public void InitGear()
	{
		if (partIcons == null)
		{
			partIcons = new PartIcon[NanoBotModel.PARTS];
			for (int i = 0; i < partIcons.Length; i++)
			{
				partIcons[i] = PUtils.CleanInstantiate(partIconPrefab, partContainers[i].transform);
			}
		}
		for (int i = 0; i < partIcons.Length; i++)
		{
			// Maps gear index i to a slot id for the bot's current level; slot ids that are not
			// gear hide the icon.
			var slotId = model.GearToSlot(model.level, i);
			var showIt = NanoPart.IsGear(slotId);
			partIcons[i].gameObject.SetActive(showIt);
			if (showIt)
			{
				var fittedPart = model.fittedParts[i];
				// A fitted part is shown only if it is non-zero and fits this slot; otherwise the
				// empty slot itself is drawn with the flag set to true.
				if (fittedPart > 0 && NanoPart.IsFittable(slotId, fittedPart))
					partIcons[i].Init(fittedPart, false, 0, false, 1, 1);
				else
					partIcons[i].Init(slotId, false, 0, true, 1, 1);

				partIcons[i].SetClickHandling(model, i);
			}
		}
		// Highlights the upgrade button when the level can be raised under the player's current
		// maximum bot level.
		upgradeButton.SetHighlighted(model.CanRaiseLevel(master.pdata.MaxBotLevel()));
	}

	public void PartEquipped(int partId, int partIndex)
	{
		partIcons[partIndex].PlayEquipAnimation();
		// The level-up check waits one second so the equip animation can play first.
		Invoke("CheckLevelUp", 1);
	}

	void DoRaiseLevel()
	{
		// Checked again because conditions may change during the one-second delay after
		// UpgradeClicked.
		if (model.CanRaiseLevel(master.pdata.MaxBotLevel()))
		{
			model.RaiseLevel();
			master.pdata.BotEvolved(model);
			master.pvp.UpdateDefense();
			master.pdata.UpdateBotFlags();
			Inventory.instance.Refresh(false);
			// Same delayed player-level check as after equipping a part.
			Invoke("CheckLevelUp", 1);
		}
	}

	void CheckLevelUp()
	{
		// Only reacts while the inventory popup is open, so a timer that fires after the player
		// has left does nothing.
		if (master.popups.IsActive(PopupId.inventory) && master.pdata.NeedPlayerLevelCatchup())
		{
			PlayerLevelPopup.Activate(null);
		}
	}

	public void UpgradeClicked()
	{
		if (!master.popups.IsActive(PopupId.inventory))
			return;

		if (model.CanRaiseLevel(master.pdata.MaxBotLevel()))
		{
			partsAnimator.SetTrigger("play");
			// Invoke counts scaled time, so the time scale is restored to 1 to make sure the
			// one-second DoRaiseLevel delay passes.
			Time.timeScale = 1;
			master.nanoAudio.Play(master.nanoAudio.ui.evolve, NanoAudio.ChannelType.Ui);
			Invoke("DoRaiseLevel", 1);
		}
		else if (model.level >= master.pdata.MaxBotLevel())
		{
			CannotBeDoneGenericPopup.instance.Activate(LS.Get("w.inventory.title.cannot_upgrade_level"), LS.Get("w.inventory.text.cannot_upgrade_level"));
		}
		else
		{
			CannotBeDoneGenericPopup.instance.Activate(LS.Get("w.inventory.title.cannot_upgrade"), LS.Get("w.inventory.text.cannot_upgrade"));
		}
	}

	public void SkillsClicked()
	{
		if (!master.popups.IsActive(PopupId.inventory))
			return;

		SkillsPopup.Activate(model);
	}

	public void InfoButtonClicked()
	{
		if (!master.popups.IsActive(PopupId.inventory))
			return;

		master.nanoAudio.ButtonClicked(false);
		SummaryPopup.instance.ActivateForModel(model, model.level, false, false, null, infoButton);
	}

	public void GetFromShopClicked()
	{
		if (!master.popups.IsActive(PopupId.inventory))
			return;

		Inventory.instance.PrepareForReturn(false);
		ShopWindow.Activate(PopupId.inventory);
	}

	public void PartInventoryClicked()
	{
		if (master.popups.IsActive(PopupId.inventory))
		{
			master.popups.Show(PopupId.partInventory, false);
		}
	}
}
