/*
 * Shows one hack donation: the donated hack part with its amount, and the donor's name.
 */
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Hack Donation Row component for VfG.
/// </summary>
public class HackDonationRow : MonoBehaviour
{
    #region Temp Variables
    public Collection hackIconCollection;
    public Text donaterName;
    #endregion

    public void Init(HackDonation donation)
    {
        PartIcon hackIcon = hackIconCollection.GetFirstObject<PartIcon>();
        hackIcon.Init(donation.hackPartNo, false, donation.amount, false, 1, 1);

        // Uses the stored donor name when no donor record is attached.
        donaterName.text = (donation.donator == null) ? donation.donatorName : donation.donator.alias;
    }
}
