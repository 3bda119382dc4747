/*
 * Shows a popup for a new alliance level: Prepare stores the instance that the static Activate
 * uses, and Fill sets the guild emblem at the current level before the popup opens.
 */
using UnityEngine;
using UnityEngine.UI;


public class NewAllianceLevelPopup : PanelWindow
{
    public Collection guildEmblemCollection;

    private static NewAllianceLevelPopup instance;

    public override void Prepare()
    {
        instance = this;
        base.Prepare();
    }

    public void DismissClicked()
    {
        this.CloseMeClick();
    }

    #region Privates
    private void Fill()
    {
        var emblem = this.guildEmblemCollection.GetFirstObject<GuildEmblem>();
        emblem.Init(Alliance.my.guildId, Alliance.my.level);
        // Stores the shown level as last known in player data.
        master.pdata.lastKnownGuildLevel = Alliance.my.level;
    }
    #endregion

    #region Public Statics
    public static void Activate()
    {
        instance.Fill();
        instance.master.popups.Show(PopupId.newAllianceLevelPopup, true);
    }
    #endregion
}
