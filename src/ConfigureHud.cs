/*
 * Drives the save, cancel and test buttons of map configuration mode, all routed through the map's
 * CanStore check and its FinishConfigure or TestConfigure calls. Awake publishes the component as
 * the static instance. OnEnable picks up the main loop, which Update needs every frame.
 */
using UnityEngine;

/// <summary>
/// Configure hud component for VfG. A configure hub helps players with map config mode
/// </summary>
public class ConfigureHud : MonoBehaviour
{
    #region Temp Variables
    public NanoButton saveButton;

    public static ConfigureHud instance;

    private NanoMainLoop master;
    #endregion

    #region Awake/Update
    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        master = NanoMainLoop.instance;
    }

    private void Update()
    {
        // The save button's highlight follows CanStore each frame, and SetHighlighted is called
        // only when the state actually changes.
        bool canStore = master.map.CanStore();
        if (canStore && !saveButton.highlighted)
        {
            saveButton.SetHighlighted(true);
        }
        else if (!canStore && saveButton.highlighted)
        {
            saveButton.SetHighlighted(false);
        }
    }
    #endregion

    #region Button Functions
    public void SaveClicked()
    {
        if (master.map.CanStore())
        {
            master.map.FinishConfigure(true);
        }
        else
        {
            GenericPopup.instance.Activate(LS.Get("ingame.title.can_not_save"), LS.Get("ingame.text.can_not_save"));
        }
    }

    public void CancelClicked()
    {
        // An unedited configuration closes at once. An edited one asks for confirmation first, and
        // ReallyCancel is the confirm callback that discards it.
        if (master.map.mapConfigure.edited)
        {
            ConfirmGenericPopup.instance.Activate(LS.Get("ingame.title.cancel_edit"), LS.Get("ingame.text.cancel_edit"), ReallyCancel);
        }
        else
        {
            master.map.FinishConfigure(false);
        }
    }

    public void ReallyCancel()
    {
        master.map.FinishConfigure(false);
    }

    public void TestClicked()
    {
        // Testing uses the same CanStore gate as saving; a map that can't be stored can't be
        // tested either.
        if (master.map.CanStore())
        {
            master.map.TestConfigure();
        }
        else
        {
            GenericPopup.instance.Activate(LS.Get("ingame.title.can_not_test"), LS.Get("ingame.text.can_not_test"));
        }
    }
    #endregion
}
