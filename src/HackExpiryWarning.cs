using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hack expiry warning component for VfG. Show the little clock widget that displays on top of the map in the common interface if you have any available hack(s) left in your inventory
/// </summary>
public class HackExpiryWarning : MonoBehaviour
{
    #region Temp Variables
    public Text timerLabel;
    public bool turnOffWhenNoHacks;

    private int lastTs;
    #endregion

    #region Awake/Update
    private void Update()
    {
        NanoMainLoop master = NanoMainLoop.instance;
        if (master != null)
        {
            int now = master.meta.ServerTimeNow();
            bool hasHacks = NanoPart.HasAnyHacks();
            // When turnOffWhenNoHacks is false, the widget is shown even with no hacks.
            this.shown = hasHacks || !turnOffWhenNoHacks;
            // Only the contents are hidden, so Update keeps running and shows them again once
            // hacks come.
            foreach (Transform child in transform)
                child.gameObject.SetActive(this.shown);

            // The label is rebuilt only when the server second changes.
            if (this.shown && now > lastTs)
            {
                this.timerLabel.text = PUtils.CooldownToString(master.meta.seasonEndTs - now, false, false);
            }
            lastTs = now;
        }
    }
    #endregion

    #region Properties
    public bool shown { get; private set; }
    #endregion

    public void Init(bool show)
    {
        this.shown = show;
        gameObject.SetActive(show);
    }
}
