/*
 * Shows one part (gear, hack or other item) as an icon with a tier or rank background, a count
 * badge and equip-availability markers, and routes clicks by whichever popup is active. Init sets
 * all shared visuals and is called by both hack variants. SetClickHandling must come after Init,
 * because Init clears the model it stores. Until an Init runs, master is null and clicks are only
 * logged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PartIcon : MonoBehaviour, IPointerClickHandler
{
	public int partId { get; private set; }
	public CanvasGroup canvasGroup;
	public Sprite[] tierBackground;
	public Sprite[] hackRankBackground;
	public Image backgroundImage;
	public SmallItemImage partImage;
	public Material grayShaderMaterial;

	public GameObject grayVersionExtraContent;
	public GameObject moreThanOne;
	public Text levelLabel;
	public Text countLabel;
	
	public GameObject bigCountContainer;
	public Text bigCountLabel;

	public Text equipBonusDescription;
	public GameObject highTierExtraContent;

	public GameObject equipIndicator;
	public GameObject craftAvailableIndicator;
	public GameObject notAvailableIndicator;
	public Text upgradeBonusText;

	public GameObject lockedHackContainer;
	public GameObject greenAlert;
	public Text noHackLabel;

	public Text lockedHackLevelRequirementLabel;

	public Animator equipAnimator;
	public Animator levelUpAnimator;

	NanoBotModel equipBaseModel;
	int equipIndex;

	HackForSale hackForSale;
	bool locked;
	NanoMainLoop master;

	/// <summary>
	/// Hides both animator objects so a playing effect does not reappear when the icon is enabled
	/// again; the Play methods reactivate them.
	/// </summary>
	void OnDisable()
	{
		if (equipAnimator != null)
		{
			equipAnimator.gameObject.SetActive(false);
		}
		if (levelUpAnimator != null)
		{
			levelUpAnimator.gameObject.SetActive(false);
		}
	}

	public void Init(int partId, bool showEquipBonus = false, int count = 0, bool showEquipInfo = false, int minCountToShow = 1, int minPartsNeeded = 1)
	{
		master = NanoMainLoop.instance;
		canvasGroup.alpha = 1;
		this.partId = partId;
		bool gear = NanoPart.IsGear(partId);
		bool hack = !gear && NanoPart.IsHack(partId);
		bool hugeTier = false;

		// The tinted background exists only for gear and hacks, and a part counts as a hack only
		// when it is not gear.
		backgroundImage.gameObject.SetActive(gear || hack);
		if (gear)
		{
			int tier = NanoPart.GearLevel(partId);
			// Tiers outside the sprite range fall back to the nearest sprite: with four sprites,
			// tier 6 uses index 3. Hack ranks start at 1, so rank 1 uses the first sprite.
			backgroundImage.sprite = tierBackground[Mathf.Clamp(tier, 0, tierBackground.Length - 1)];
			levelLabel.text = tier.ToString();
			hugeTier = tier == NanoPart.LAST_TIER;
		}
		if (hack)
		{
			int rank = NanoPart.HackRank(partId);
			backgroundImage.sprite = hackRankBackground[Mathf.Clamp(rank - 1, 0, hackRankBackground.Length - 1)];
			levelLabel.text = string.Empty;
		}

		// Gear and hacks show the count in the small badge and other parts in the big counter. A
		// count below minCountToShow hides both, so the default of 1 hides a zero count.
		bool showMoreThanOne = count >= minCountToShow;
		bool hideMoreThanOneThing = !gear && !hack;
		// Trophies get a signed count in the big counter.
		bool trophies = partId == (int)NanoPart.Core.trophies;

		moreThanOne.SetActive(showMoreThanOne && !hideMoreThanOneThing);
		if (showMoreThanOne && !hideMoreThanOneThing)
		{
			countLabel.text = count.ToString();
		}

		bigCountContainer.SetActive(showMoreThanOne && hideMoreThanOneThing);
		if (showMoreThanOne && hideMoreThanOneThing)
		{
			bigCountLabel.text = trophies ? count.SignedInt() : count.ToString();
		}

		equipBaseModel = null;
		partImage.InitAsPart(partId);

		equipBonusDescription.gameObject.SetActive(showEquipBonus);
		if (showEquipBonus)
		{
			equipBonusDescription.text = NanoPart.EquipBonusName(partId).ToMyUpper();
		}

		if (showEquipInfo)
		{
			upgradeBonusText.text = NanoPart.EquipBonusName(partId).ToMyUpper();
		}

		// With equip info on, the icon is always grayed and exactly one marker appears. It is the
		// equip marker when at least minPartsNeeded are owned, otherwise the craft marker if the
		// part can be crafted, otherwise not available. Example: owning 0 of a needed 1 for a
		// craftable part shows the craft marker.
		bool missingParts = showEquipInfo && NanoPart.PartCount(partId) < minPartsNeeded;
		bool grayOut = showEquipInfo;
		bool craftable = missingParts && NanoPart.CanBeCrafted(partId);

		equipIndicator.SetActive(showEquipInfo && !missingParts);
		craftAvailableIndicator.SetActive(craftable);
		notAvailableIndicator.SetActive(missingParts && !craftable);
		partImage.image.material = (grayOut ? grayShaderMaterial : null);
		backgroundImage.material = (grayOut ? grayShaderMaterial : null);

		grayVersionExtraContent.SetActive(grayOut);
		highTierExtraContent.SetActive(!grayOut && hugeTier);

		// Hidden here so that only InitAsHackForSale, which sets it after Init returns, can show
		// it.
		lockedHackContainer.SetActive(false);
	}

	public void InitAsHackInPlanningOrPicking(int hackId, bool planning)
	{
		bool isEmpty = hackId == NanoPart.emptyHack;
		noHackLabel.gameObject.SetActive(isEmpty);
		// The alert shows on an empty hack slot only in planning, and only when
		// NanoPart.HasAnyHacks is true.
		greenAlert.SetActive(isEmpty && NanoPart.HasAnyHacks() && planning);

		Init(hackId, count: NanoPart.PartCount(hackId));
	}

	public void InitAsHackForSale(HackForSale sale, int level)
	{
		// A hack below the required level gets count 0 with minCountToShow 1, so its badge is
		// hidden. An unlocked one uses 0, so its badge shows even when none are owned.
		locked = level < sale.requiredLevelToBuy;

		Init(sale.hackPartNo, count: locked ? 0 : NanoPart.PartCount(sale.hackPartNo), minCountToShow: locked ? 1 : 0);

		lockedHackContainer.SetActive(locked);
		if (locked)
		{
			lockedHackLevelRequirementLabel.text = sale.requiredLevelToBuy.ToString();
		}

		// Stored for the alliance click, which opens the buy popup unless the hack is locked.
		hackForSale = sale;
	}

	public void SetHalfTransparent()
	{
		canvasGroup.alpha = 0.5f;
	}

	public void PlayEquipAnimation(bool showBonusText = true)
	{
		upgradeBonusText.gameObject.SetActive(showBonusText);
		equipAnimator.gameObject.SetActive(true);
		equipAnimator.SetTrigger("play");
	}

	public void PlayLevelUpAnimation()
	{
		levelUpAnimator.gameObject.SetActive(true);
		levelUpAnimator.SetTrigger("play");
	}

	public void UpdateCountAndPunch(int count)
	{
		countLabel.text = count.ToString();
		// Resets the scale so a punch cut short by a new one does not leave the badge enlarged.
		moreThanOne.transform.localScale = Vector3.one;
		iTween.PunchScale(moreThanOne, Vector3.one * 1.8f, 0.8f);
	}

	public void SetClickHandling(NanoBotModel model, int idx)
	{
		equipBaseModel = model;
		equipIndex = idx;
	}

	public void OnPointerClick(PointerEventData pevent)
	{
		if (master == null)
		{
			Debug.LogError("Trying to click on a PartIcon that has not been initialized. Name:" + name + " PopupId:" + NanoMainLoop.instance.popups.ActiveId());
			return;
		}
		// Popups are tested in this order and the first active one decides the click, so an icon
		// reachable from several popups follows the earliest match.
		if (master.popups.IsActive(PopupId.partInventory))
		{
			master.nanoAudio.ButtonClicked();
			if (NanoPart.IsGear(partId))
			{
				SummaryPopup.instance.ActivateAsRecyclable(partId, partImage.gameObject);
			}
			else
			{
				master.infoOverlay.InitForSimpleTip(partImage.gameObject, partId, true);
			}
		}
		else if (master.popups.IsActive(PopupId.pickItem))
		{
			master.nanoAudio.ButtonClicked();
			PickItemPopup.instance.PartClicked(partId, gameObject);
		}
		else if (master.popups.IsActive(PopupId.alliance))
		{
			master.nanoAudio.ButtonClicked();
			if (locked)
			{
				master.infoOverlay.InitForSimpleTip(partImage.gameObject, partId, true);
			}
			else
			{
				BuyHackPopup.Activate(hackForSale);
			}
		}
		else if (master.popups.IsActive(PopupId.gamePlanning) || master.popups.IsActive(PopupId.loot))
		{
			master.nanoAudio.ButtonClicked();
			if (NanoPart.IsHack(partId))
			{
				PickItemPopup.instance.ActivateForHacks(gameObject);
			}
			else if (NanoPart.IsGear(partId))
			{
				SummaryPopup.instance.ActivateForGear(partId, gameObject);
			}
			else
			{
				master.infoOverlay.InitForSimpleTip(partImage.gameObject, partId, true);
			}
		}
		else if (master.popups.IsActive(PopupId.equipPopup))
		{
			master.nanoAudio.ButtonClicked();
			EquipPopup.instance.CraftPartClicked(this);
		}
		else if (equipBaseModel != null)
		{
			// A model set by SetClickHandling acts only while the inventory is open. An empty slot
			// (0) opens the equip popup for that slot, and a fitted one shows its bonus name. In
			// other popups the click does nothing.
			if (master.popups.IsActive(PopupId.inventory))
			{
				master.nanoAudio.ButtonClicked();
				if (equipBaseModel.fittedParts[equipIndex] == 0)
				{
					EquipPopup.Activate(equipBaseModel, equipIndex);
				}
				else
				{
					master.infoOverlay.InitForTip(partImage.gameObject, NanoPart.EquipBonusName(partId));
				}
			}
		}
		else
		{
			master.nanoAudio.ButtonClicked();
			master.infoOverlay.InitForSimpleTip(partImage.gameObject, partId, true);
		}
	}
}
