/*
 * Lists every part for the inventory with its owned count, building the icons over several frames
 * in a coroutine and rebuilding while hacks are near expiry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PartInventoryPopup : PanelWindow {
	public Collection partCollection;
	public UnityEngine.UI.ScrollRect mainScrollRect;
	public HackExpiryWarning hackExpiry;

	bool jumpToStart;
	bool hasHacks;

	public static PartInventoryPopup instance;

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	protected override void ExtraShow()
	{
		// Scrolling stays off and the list hidden until FillData finishes.
		mainScrollRect.vertical = false;
		partCollection.gameObject.SetActive(false);
        
		returnPopupId = PopupId.inventory;
		jumpToStart = true;
		Refresh();
	}

	/// <summary>
	/// While hacks exist the list is rebuilt whenever the expiry warning is not showing; Refresh
	/// recomputes hasHacks, so this stops once none remain.
	/// </summary>
	protected override void  ExtraUpdate()
	{
		if(hasHacks)
		{
			if (!hackExpiry.shown)
			{
				Refresh();
			}
		}
	}

	private IEnumerator FillData()
	{
		List<int> ids = NanoPart.IdsForListing();
		PartIcon[] icons = partCollection.Create<PartIcon>(ids.Count, false);

		int i = 0;
		for(; i<ids.Count;++i)
		{
			var id = ids[i];
            int count = NanoPart.PartCount(id);
            icons[i].Init(id, false, count, false, 0, 1);
			// Yields after indices 2, 52, 102 and so on, spreading a long list across frames.
			if(i%50 == 2)
				yield return null;
		}

		partCollection.gameObject.SetActive(true);
		mainScrollRect.vertical = true;
		if(jumpToStart)
		{
			mainScrollRect.verticalNormalizedPosition = 0.99f;
			// Only the first fill after showing jumps; later refreshes keep the user's place.
			jumpToStart = false;
		}
	}

	public void Refresh()
    {
        hasHacks = NanoPart.HasAnyHacks();
        hackExpiry.Init(hasHacks);
        StartCoroutine(FillData());
    }
}
