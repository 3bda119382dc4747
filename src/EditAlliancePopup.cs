/*
 * Editor for my alliance's description and minimum join level; the name is shown but not editable.
 * Changes are written into the Alliance object on save, and UpdateMyAlliance schedules the backend
 * save.
 */
using UnityEngine; 
using UnityEngine.UI;
	
public class EditAlliancePopup : PanelWindow 
{ 
	public Collection guildEmblemCollection;
	public Text nameLabel;
	public InputField descriptionInput;

	public Slider minLevelSlider;
	public Collection minPlayerLevelCollection;

	private int minLevel;
	private Alliance alliance;

	private static EditAlliancePopup instance;

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	public void Show(Alliance a)
	{
		alliance = a;
		GuildEmblem emblem = guildEmblemCollection.GetFirstObject<GuildEmblem>();
		emblem.Init(a.guildId, a.level);
		nameLabel.text = a.name;
		descriptionInput.text = a.description;
		minLevel = a.minLevelToJoin;
		minPlayerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(minLevel);
		minLevelSlider.value = minLevel;
	}

	public void SaveClicked()
	{
		alliance.description = descriptionInput.text;
		alliance.minLevelToJoin = minLevel;
		// The save itself is sent later by the alliance window's backend pass once needToSave is
		// set.
		NanoMainLoop.instance.alliances.UpdateMyAlliance();
		master.popups.Pop(PopupId.editAlliance);
	}

	public void OnReplaySliderValueChanged(float value)
	{
		// The slider value is rounded to a whole level and the badge is updated to match.
		minLevel = minLevelSlider.value.RoundToInt();
		minPlayerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(minLevel);
	}

	public static void Activate(Alliance a)
	{
		instance.Show(a);
		instance.master.popups.Show(PopupId.editAlliance, true);
	}

}
