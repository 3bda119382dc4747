/*
 * Shows alliances ranked from the leaderboard or matching a name search, with the player's own
 * alliance pinned in a separate row. Refresh either hides the rows behind the loading indicator or
 * draws the stored leaderboard at once, and PopulateAllianceList rebuilds the rows from any array
 * it is given.
 */
using UnityEngine;
using UnityEngine.UI;

public class OtherAlliancesTab : MonoBehaviour
{

    public InputField allianceNameInput;
    public Collection allianceRowsCollection;
    public Collection myAllianceRowCollection;
    public GameObject loadingAlliances;
    public NanoButton closeSearchButton;
    public Text allianceRowTitleLabel;
   
    NanoMainLoop master;

    public void Refresh()
    {
        master = NanoMainLoop.instance;
        // A true result keeps the rows hidden under the loading indicator; otherwise the
        // leaderboard already held is drawn immediately.
        if (master.alliances.InitiateGetleaderboard())
        {
            ShowLoading();
        }
        else
        {
            PopulateAllianceList(master.alliances.leaderboard);
        }
    allianceRowTitleLabel.text = LS.ToMyUpper(LS.Get("w.alliance.title.rank"));
    closeSearchButton.SetEnabled(false);
    }

    public void PopulateAllianceList(Alliance[] alliances)
    {
        myAllianceRowCollection.gameObject.SetActive(Alliance.my != null);
        if(Alliance.my != null)
        {
            myAllianceRowCollection.GetFirstObject<AllianceInfoRow>().Init(Alliance.my.rank, Alliance.my);
        }

        allianceRowsCollection.gameObject.SetActive(true);
        loadingAlliances.SetActive(false);
        // Old rows are cleared first so search results never mix with the previous list; new rows
        // follow the array's order.
        allianceRowsCollection.Clear(false);
        for (int a = 0; a < alliances.Length; a++)
        {
            Alliance alliance = alliances[a];
            allianceRowsCollection.GetNewObject<AllianceInfoRow>().Init(alliance.rank, alliance);
        }
    }

    public void SearchClicked()
    {
        // An empty name starts no search and changes nothing.
        if (allianceNameInput.text.Length > 0)
        {
            allianceRowTitleLabel.text = LS.ToMyUpper(LS.Get("w.alliance.title.search"));
            ShowLoading();
            NanoMainLoop.instance.alliances.InitiateSearchAlliances(allianceNameInput.text);
            closeSearchButton.SetEnabled(true);
        }
    }

    private void ShowLoading()
    {
        loadingAlliances.SetActive(true);
        allianceRowsCollection.gameObject.SetActive(false);
    }

    public void CloseSearchClicked()
    {
        // Refresh then restores the rank title and disables this button again.
        allianceNameInput.text = string.Empty;
        Refresh();
    }
}
