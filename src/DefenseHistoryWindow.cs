/*
 * Shows the PvP defense history entries newer than hideHistoryUntilTs, or an empty-state panel
 * when none remain, and marks all entries seen on show.
 */
using UnityEngine; 
using UnityEngine.UI;
	
public class DefenseHistoryWindow : PanelWindow 
{
	public GameObject noDefenseHistoryContent;
	public Collection defenseRows;

	protected override void ExtraShow()
	{
		returnPopupId = PopupId.pvpArena;
		master.pvp.MarkAllSeen();
		Refresh();
	}

	private void Refresh()
	{
		var history = master.pvp.matchHistory;
		// A counting pass sizes the row collection first; the second pass fills rows in the same
		// order with the same filter, so j never passes count.
		int count = 0;
		for (int i=0; i<history.Count;++i) 
		{
			if (history[i].ts > master.pvp.hideHistoryUntilTs) count++;
		}
		noDefenseHistoryContent.SetActive(count == 0);
		defenseRows.gameObject.SetActive(count > 0);
		if (NanoMeta.debugLogging) Debug.Log("--- show history of " + count);
		if (count > 0)
		{
			var rows = defenseRows.Create<DefenseHistoryRow>(count, false);
			int j = 0;
			for (int i=0; i<history.Count; ++i) 
			{
				if (history[i].ts > master.pvp.hideHistoryUntilTs) rows[j++].Init(history[i]);
			}
		} 
	}
}
