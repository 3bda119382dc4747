/*
 * Popup announcing an unlock in one of two variants: a bot blueprint, through Activate with a
 * model, or a gear part, through Activate with a part number. Both static entry points go through
 * the instance set in Prepare, so Prepare must have run first. Dismissing closes it and may chain
 * to the player level popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitanUnlockedPopup : PanelWindow {
    public Collection iconCollection;
    public Collection gearCollection;

    public GameObject gearContent;
    public GameObject blueprintContent;
    public Text partName;

    public static TitanUnlockedPopup instance;

    public override void Prepare() {
        instance = this;
        base.Prepare();
    }

    public void DismissClicked() {
        CloseMeClick();

        if (master.pdata.NeedPlayerLevelCatchup()) {
            PlayerLevelPopup.Activate();
        }
    }

    public static void Activate(NanoBotModel model) {
        instance.iconCollection.GetFirstObject<InventoryIcon>().Init(model);

        if (!instance.master.popups.IsActive(PopupId.titanUnlockedPopup)) {
            instance.master.popups.Show(PopupId.titanUnlockedPopup, true);
        }

        instance.gearContent.SetActive(false);
        instance.blueprintContent.SetActive(true);
    }

    public static void Activate(int partNo) {
        // The part variant changes nothing if the popup is already showing, whereas the bot
        // variant always refills its icon and switches to blueprint content.
        if (!instance.master.popups.IsActive(PopupId.titanUnlockedPopup)) {
            instance.partName.text = NanoPart.Name(partNo);
            instance.gearCollection.GetFirstObject<PartIcon>().Init(partNo);

            instance.master.popups.Show(PopupId.titanUnlockedPopup, true);

            instance.gearContent.SetActive(true);
            instance.blueprintContent.SetActive(false);
        }
    }
}
