/*
 * Name editing window: an unchanged name just closes, a free name is saved and the settings view
 * refreshed, and a taken name shows an error. Close syncs the name to Helpshift when available and
 * runs the exit callback once.
 */
using UnityEngine; 
using UnityEngine.UI;
using System;
	
public class EditAvatarWindow : PanelWindow
{
	public InputField nameInputField;
	public Text errorLabel;
	private Action exitCallback;

	public static EditAvatarWindow instance;

	public override void Prepare()
	{
		instance = this;		
		base.Prepare();
	}
	    
	protected override void ExtraShow()
	{
		errorLabel.text = string.Empty;
	}

	public void EditBeingDone()
	{
		errorLabel.text = string.Empty;
	}

	public void EditNameDone()
	{
		string alias = nameInputField.text;
		// The unchanged-name case closes before the name-taken check.
		if (alias == master.meta.playerAlias) Close();
		else if (!master.meta.NameTaken(alias))
		{
			master.meta.UpdateAlias(alias);
			SettingsWindow.instance.Refresh();
			Close();
		}
		else
		{
			errorLabel.text = LS.Get("w.editavatar.text.name_taken");
		}
	}

	private void Close()
	{
		// Helpshift is given the current alias, which already holds the new name after
		// UpdateAlias.
		if (master.meta.HasHelpshift()) NanoMeta.help.setNameAndEmail(master.meta.playerAlias, master.meta.betaEmail);
		CloseMeClick();
		if (exitCallback != null)
		{
			exitCallback();
			exitCallback = null;
		}

	}

	public void Activate(Action exitCallback)
	{
		this.exitCallback = exitCallback;
		master.popups.Show(PopupId.editAvatar, true);
	}

}
