/*
 * Shows one alliance event as a list row. Init fills the actor name, the message text and its
 * color, and the age label, and sets master. Update needs master, so it does nothing until Init
 * has run, and after that it refreshes the age label from server time.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Alliance event row component for VfG. An alliance event row represents an alliance event in the Alliance window.
/// </summary>
public class AllianceEventRow : MonoBehaviour
{
    public Color highlightColor;
    public Color positiveColor;
    public Color regularColor;
    public Color negativeColor;
    public Text actorNameLabel;
    public Text dateLabel;
    public Text messageLabel;

    private int eventTs;
    private int lastTs;
    private AllianceEvent ae;
    private NanoMainLoop master;

    #region Start/Update

    private void Update()
    {
        if (master != null)
        {
            int now = master.meta.ServerTimeNow();
            // The label refreshes once at least five units of server time have passed. lastTs
            // starts at zero, so the first Update after Init refreshes at once.
            if (now > lastTs + 4)
            {
                SetDateLabel();
                lastTs = now;
            }
        }
    }

    #endregion

    private void SetDateLabel()
    {
        // The elapsed server time since the event's timestamp feeds the "ago" text.
        int dt = master.meta.ServerTimeNow() - ae.ts;
        dateLabel.text = LS.Format("w.alliance.text.X_ago", PUtils.CooldownToString(dt, false, false));
    }

    private Color GetColor(int eventId)
    {
        NanoStyles styles = master.styles;
        // Event ids are grouped into style colors, and any id not listed here falls back to the
        // neutral color.
        switch (eventId)
        {
            case 24:
            case 30:
                return styles.goodAmountText;
            case 10:
            case 14:
            case 16:
                return styles.positive;
            case 11:
            case 15:
                return styles.badAmountText;
            default:
                return styles.neutralAmountText;
        }
    }

    private string ActorName(Alliance a, AllianceEvent e)
    {
        // For event id 40, the row names the alliance itself instead of the member who acted.
        if (e.eventId == 40)
        {
            return a.name;
        }
        return e.actorName;
    }

    public void Init(Alliance a, AllianceEvent e)
    {
        this.master = NanoMainLoop.instance;
        this.ae = e;
        actorNameLabel.text = ActorName(a, e);
        messageLabel.text = e.ToText();
        messageLabel.color = GetColor(e.eventId);
        SetDateLabel();
    }
}
