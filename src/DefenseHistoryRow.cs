/*
 * Shows one past defense in the defense history popup and starts its replay or a revenge. Init
 * fills the attacker, attack count, star result, age, trophy change and button visibility. A
 * replay that is not cached is fetched through Update. ReplayClicked only sets loadReplay, and the
 * first frame in which meta is not busy shows the loading popup, requests the replay and clears
 * the flag.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Defense history row component for VfG. A defense history row represents the defence log in the Defense (history) popup.
/// </summary>
public class DefenseHistoryRow : MonoBehaviour
{
    #region Temp Variables
    public Text nameLabel;
    public Collection playerLevelCollection;
    public Text attacksLabel;
    public Text dateLabel;
    public GameObject newIndicator;
    public Text trophyModifierLabel;
    public NanoButton replayButton;
    public NanoButton revengeButton;
    public GameObject lostContainer;
    public GameObject wonContainer;
    public Image[] stars;

    private MultiplayerHistoryMatch match;
    private NanoMainLoop master;
    private bool loadReplay;
    #endregion

    #region Update
    private void Update()
    {
        if (loadReplay && !master.meta.Busy())
        {
            master.popups.Show(PopupId.loading, false);
            master.meta.GetReplay(match);
            loadReplay = false;
        }
    }
    #endregion

    public void Init(MultiplayerHistoryMatch match)
    {
        this.master = NanoMainLoop.instance;
        this.match = match;

        nameLabel.text = match.attacker.alias;
        playerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(match.attacker.teamLevel);

        int attacks = match.attacks;
        // When the attacker earned any stars, one attack is dropped from the count; 3 attacks with
        // bestResult 2 shows 2.
        if (match.bestResult > 0)
        {
            attacks--;
        }
        attacksLabel.text = attacks.ToString();

        // bestResult is a star count. Zero shows the lost state, and star i shows when i is below
        // it, so 2 lights stars 0 and 1.
        lostContainer.SetActive(match.bestResult == 0);
        wonContainer.SetActive(match.bestResult > 0);
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].gameObject.SetActive(i < match.bestResult);
        }

        int dt = master.meta.ServerTimeNow() - match.ts;
        dateLabel.text = LS.Format("w.defense.text.X_ago", PUtils.CooldownToString(dt, false, false));

        trophyModifierLabel.text = PUtils.SignedInt(match.trophyMod);

        // Revenge shows only while revenges are left, and replay only when the match has a
        // non-empty replay id.
        revengeButton.gameObject.SetActive(match.revengesLeft > 0);
        replayButton.gameObject.SetActive(!string.IsNullOrEmpty(match.replayId));

        // Clears any pending load, so a reused row does not fetch the replay of a previously shown
        // match.
        loadReplay = false;
    }

    #region Button Functions

    public void ReplayClicked()
    {
        if (NanoMeta.debugLogging)
        {
            Debug.Log("## replay");
        }
        // Clicks are ignored unless the defense history popup is open.
        if (!master.popups.IsActive(PopupId.defenseHistory))
        {
            return;
        }
        // A cached replay plays at once; otherwise the fetch is deferred to Update until meta is
        // free.
        if (match.replay == null)
        {
            loadReplay = true;
        }
        else
        {
            master.pvp.ReplayLoaded(match, match.replay);
        }
    }

    public void RevengeClicked()
    {
        if (!master.popups.IsActive(PopupId.defenseHistory))
        {
            return;
        }
        if (NanoMeta.debugLogging)
        {
            Debug.Log("## revenge");
        }
        // Revenge starts only when meta isn't busy. A click while busy does nothing and is not
        // retried.
        if (!master.meta.Busy())
        {
            master.pvp.StartRevenge(match);
        }
    }

    #endregion
}
