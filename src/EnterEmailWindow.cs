/*
 * Collects a beta-tester email, rejects obviously malformed input with a localized error, and on
 * success stores it, closes the popup and runs the callback passed to Activate.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Boomlagoon.JSON;

public class EnterEmailWindow : PanelWindow {
	public InputField emailInputField;
	public Text errorLabel;

	private Action exitCallback;

	public static EnterEmailWindow instance;

	public override void Prepare() {
		instance = this;
		base.Prepare();
	}

	protected override void ExtraShow() {
		errorLabel.text = string.Empty;
	}

	public void EditBeingDone() {
		errorLabel.text = string.Empty;
	}

	public void EditEmailDone() {
		string email = emailInputField.text;
		int atPos = email.IndexOf('@');
		if (email.Length < 5 || atPos < 0 || email.IndexOf('.', atPos) < 0) {
			errorLabel.text = LS.Get("w.enteremail.text.bad_email");
		} else {
			master.meta.betaEmail = email;
			Close();
		}
	}

	private void Close() {
		if (master.meta.HasHelpshift()) {
			NanoMeta.help.setNameAndEmail(master.meta.playerAlias, master.meta.betaEmail);
		}
		CloseMeClick();
		// The callback runs once and is then cleared, so a later close with no new Activate call
		// invokes nothing.
		if (exitCallback != null) {
			exitCallback();
			exitCallback = null;
		}
	}

	public void Activate(Action exitCallback) {
		this.exitCallback = exitCallback;
		master.popups.Show(PopupId.enterEmail);
	}
}
