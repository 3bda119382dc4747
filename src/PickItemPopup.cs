/*
 * Lets the player choose a bot model or hack for the loadout, or a model for an enemy hero while
 * configuring a defense. Each Activate method stores its context, then InitPicks sets the mode and
 * shows the popup, and ExtraShow fills bots or hacks by mode. Clicks go through SummaryPopup or
 * straight to SelectionConfirmed, which writes the choice, refreshes the planning window and pops
 * this popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PickItemPopup : PanelWindow {
	
	public static PickItemPopup instance;

	public Collection itemCollection;
	public GameObject configureExtraControls;
	public Toggle dropOnDemandToggle;

	public GameObject hackContainer;
	public Collection hackPartCollection;
	public GameObject noHacksContainer;
	public HackExpiryWarning hackExpiryWarning;
	public GameObject goToAllianceButton;

	public GameObject hacksContainer;

	SubtitledItem[] items;
	/// <summary>
	/// The model being replaced, or null when a hack is being picked.
	/// </summary>
	NanoBotModel old;
	PickType pickType;
	EnemyHeroDeploy configured;
	int hacks;

	private enum PickType { normal, warp, configure, hacks }

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	protected override void ExtraShow()
	{
		itemCollection.gameObject.SetActive(false);
		configureExtraControls.SetActive(pickType == PickType.configure);

		hackContainer.SetActive(false);

		if(pickType == PickType.hacks) {
			FillHacks();
		} else {
			FillBots();
		}
	}

	protected override void ExtraUpdate()
	{
		if(pickType == PickType.hacks)
		{
			// The whole fill reruns once the expiry warning is no longer shown, but only in hack
			// mode with hacks listed.
			if(hacks > 0 && !hackExpiryWarning.shown)
			{
				if(NanoMeta.debugLogging)
					Debug.Log("Hack expiry is gone, refresh!");
				ExtraShow();
			}
		}
	}

	private int Width(int items)
	{
		// For 3 items: 300 + 80 + 40 = 420.
		return 100 * items + (items-1) * 40 + 40;
	}

	private void FillBots() {
		bool warp = pickType == PickType.warp;
		// Entry i shows models[FIRST_BASIC + 1 + i], so listing starts at the model after
		// FIRST_BASIC.
		items = itemCollection.Create<SubtitledItem>(NanoBotModel.maxModels-1, false);

		for(int i = 0; i<items.Length; i++) {
			NanoBotModel model = NanoBotModel.models[NanoBotModel.FIRST_BASIC+1+i];
			bool isOld = old == model;
			bool usable;

            if(pickType == PickType.configure)
            {
                usable = master.map.mapConfigure.UsableBotModelForDefense(model);
            }
            else
            {
                // A model needs a level and must be either the one being swapped out or not
                // already in use, so one model cannot fill two slots.
                usable = model.level > 0 && (isOld || !master.pdata.activeItems.InUse(model));
                if(warp && !model.CanBeUsedInWarp())
                {
                    usable = false;
                }
            }
			items[i].InitForPicking(model, usable, isOld, warp);
		}

		itemCollection.gameObject.SetActive(true);
	}

	private void FillHacks()
	{
		List<int> partsForPicking = NanoPart.HacksForListing();
		// With 3 listed parts hacks is 2 and three icons are made; with a single listed part
		// nothing is listed and the no-hacks panel appears.
		hacks = partsForPicking.Count - 1;

	    if (hacks > 0)
	    {
	        PartIcon[] icons = hackPartCollection.Create<PartIcon>(partsForPicking.Count, false);

	        for (int i = 0; i < icons.Length; i++)
	        {
	            icons[i].InitAsHackInPlanningOrPicking(partsForPicking[i], false);
	        }
	    }

	    hackExpiryWarning.Init(hacks > 0);
		
		hackPartCollection.gameObject.SetActive(hacks > 0);
		hacksContainer.SetActive(hacks > 0);	

		noHacksContainer.SetActive(hacks == 0);

		hackContainer.SetActive(true);
		goToAllianceButton.SetActive(master.alliances.Unlocked());
	}

	public void GoToAllianceHacks()
	{
		master.map.TurnOff();
		if(Alliance.my == null)
		{
			AllianceWindow.instance.Activate(AllianceWindow.Tab.home);
		} else {
			AllianceWindow.instance.Activate(AllianceWindow.Tab.hacks);
		}
		
	}

	private void InitPicks(PickType pickType) {
		// ExtraShow branches on pickType, so it is stored before the popup is requested.
		this.pickType = pickType;
		master.popups.Show(PopupId.pickItem, true);
	}

	public void Activate(NanoBotModel old, bool warp, GameObject from) {
		this.old = old;

		SetZoomInOrigin(from);

		InitPicks(warp ? PickType.warp : PickType.normal);
	}

	public void ActivateForHacks(GameObject from) {
		old = null;

		SetZoomInOrigin(from);

		InitPicks(PickType.hacks);
	}

	public void ActivateForConfigure(EnemyHeroDeploy enemyHero)
	{
		old = NanoBotModel.Find(enemyHero.botModelType);
		// configured is set before the toggle, so a change event from the toggle writes to this
		// hero.
		configured = enemyHero;
		dropOnDemandToggle.isOn = enemyHero.dropOnDemand;

        SetZoomInOrigin(null);

        InitPicks(PickType.configure);
	}

	public void SelectionConfirmed(NanoBotModel item, int partNo) {
		// Branch order matters: configure mode edits the enemy hero, a positive partNo sets the
		// hack, a missing or unreal old adds a bot, a different item replaces, and picking the
		// same model saves nothing.
		if(pickType == PickType.configure) {
			configured.UpdateModel(item);
			master.map.mapConfigure.MarkEdited();
		} else if(partNo > 0) {
			master.pdata.activeItems.hack = partNo;
			master.meta.lazySave = true;
		} else if(old == null || !old.IsReal()) {
			master.pdata.activeItems.Add(item);
			master.meta.lazySave = true;
		} else if(item != old) {
			master.pdata.activeItems.ReplaceBot(old, item);
			master.meta.lazySave = true;
		}

		if(!master.map.IsConfiguring()) {
			PlanningWindow.instance.Refresh();
		}
		// The pop is skipped when the popup is no longer active.
		if(master.popups.IsActive(PopupId.pickItem)) {
			master.popups.Pop(PopupId.none);
		}
	}

	public bool ItemClicked(NanoBotModel model, bool selectable, GameObject iconObj) {
		// Models below level 1 ignore the click and report false.
		if(model.level < 1) {
			return false;
		}
		// The current model or an unusable one opens a view-only summary; any other opens a choose
		// summary with this popup as the picker.
		if(model == old || !selectable) {
			SummaryPopup.instance.ActivateForModel(model, model.level, false, true, null, iconObj);
		} else {
			SummaryPopup.instance.ActivateForChooseHero(this, model, iconObj);
		}
		return true;
	}

	public void PartClicked(int partNo, GameObject iconObj) {
		// A hack at level 0 is applied at once, without a summary.
		if(NanoPart.HackLevel(partNo) == 0) {
			SelectionConfirmed(null, partNo);
		} else {
			SummaryPopup.instance.ActivateForChooseHack(this, partNo, iconObj);
		}
	}

	public void OnDropOnDemandValueChanged(bool value)
	{
		if(NanoMeta.debugLogging)
		{
			Debug.Log("Setting dropOnDemand to " + value);
		}
		configured.SetDropOnDemand(value);
		master.map.mapConfigure.MarkEdited();
	}
}
