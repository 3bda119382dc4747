/*
 * Help panel that loads a new tip each time it opens and offers FAQ and contact pages from the
 * in-app help service, plus external community links. Help actions first pass CheckHelpshiftClick,
 * which can divert the player to the avatar editor.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System;

public class HelpWindow : PanelWindow {
	public GameObject contactUsIndicator;
	public Text contactUsCountLabel;
	public Text motdLabel;
	public Text tipLabel;

	protected override void ExtraShow() {
		NextTipClicked();
	}

	protected override void ExtraUpdate () {
	}

	/// <summary>
	/// Nests the tags under hs-tags inside hs-custom-metadata, the dictionary shape passed to the
	/// FAQ and conversation calls.
	/// </summary>
	public static Dictionary<string, object> GetHelpShiftConfig(string[] tags) {
		var dict = new Dictionary<string, object>();
		var customMetadata = new Dictionary<string, object>();
		customMetadata.Add("hs-tags", tags);
		dict.Add("hs-custom-metadata", customMetadata);
		return dict;
	}

	/// <summary>
	/// Returns true only when the help service exists and the alias is acceptable. A bad alias
	/// opens the avatar editor with the action as its callback, and the click sound gets true only
	/// when help is unavailable.
	/// </summary>
	private bool CheckHelpshiftClick(Action next) {
		if (!master.meta.HasHelpshift()) {
			Debug.LogWarning("No helpshift!");
			master.nanoAudio.ButtonClicked(true);
			return false;
		}
		else if (master.meta.BadAlias()) {
			EditAvatarWindow.instance.Activate(next);
			master.nanoAudio.ButtonClicked(false);
			return false;
		}
		else {
			master.nanoAudio.ButtonClicked(false);
			return true;
		}
	}

	public void FaqClicked() {
		if (CheckHelpshiftClick(FaqClicked)) {
			NanoMeta.help.showFAQs(GetHelpShiftConfig(new []{"robocide"}));
		}
	}

	public void ContactUsClicked() {
		if (CheckHelpshiftClick(ContactUsClicked)) {
			NanoMeta.help.showConversation(GetHelpShiftConfig(new []{"robocide"}));
		}
	}

	public void ForumClicked() {
		Application.OpenURL("http://forum.studio.example/");
	}
	public void FacebookClicked() {
		Application.OpenURL("https://www.facebook.com/robocide");
	}
	public void TwitterClicked() {
		Application.OpenURL("https://twitter.com/RobocideGame");
	}

	public void NextTipClicked() {
		tipLabel.text = LoadingWindow.instance.NextHint();
	}

	public void PrevTipClicked() {
	}
}
