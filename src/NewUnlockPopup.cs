/*
 * Shows a popup for the warp reward: Prepare stores the shared instance, and ActivateForWarp fills
 * the localized title, the reward text with the cash amount and a tip, then opens it.
 */
using UnityEngine;
using UnityEngine.UI;


public class NewUnlockPopup : PanelWindow
{
    public Text titleLabel;
    public Text descriptionLabel;
    public Text subDescriptionLabel;

    /// <summary>
    /// Set in Prepare and null until this window has been prepared.
    /// </summary>
    public static NewUnlockPopup instance;

    #region Implemented Abstracts
    public override void Prepare()
    {
        instance = this;
        base.Prepare();
    }
    #endregion


    #region Public Statics
    public void ActivateForWarp(int cash)
    {
        this.titleLabel.text = LS.ToMyUpper(LS.Get("w.newunlock.title.warp_reward"));
        this.descriptionLabel.text = LS.Format("w.newunlock.text.warp_reward", cash);
        this.subDescriptionLabel.text = LS.Get("w.newunlock.text.warp_tip");
        this.master.popups.Show(PopupId.newUnlock, true);
    }
    #endregion
}
