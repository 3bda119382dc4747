using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Craft Ingredient Count Box component for VfG. Displays the counter for the amounts of a workbench part
/// </summary>
public class CraftIngredientCountBox : MonoBehaviour
{
	#region Temp Variables
	public Text haveLabel;
	public Text wantedLabel;

	private int have;
	private int need;
    #endregion

    public void Init(int have, int need)
    {
        this.have = have;
        this.need = need;

        NanoMainLoop master = NanoMainLoop.instance;
        // The count turns red while it is below the requirement; equal or above shows as good.
        haveLabel.color = (have < need) ? master.styles.badAmountText : master.styles.goodAmountText;

        haveLabel.text = this.have.ToString();
		wantedLabel.text = "/" + this.need;
	}

    /// <summary>
    /// This function updates the count number and add animations to it
    /// </summary>
    public void UpdateCountAndPunch(int count)
    {
		// need is kept as it is and only the have count changes.
		this.Init(count, need);
		// The scale is reset first so that repeated punches don't build on an unfinished one.
		haveLabel.transform.localScale = Vector3.one;
		iTween.PunchScale(haveLabel.gameObject, Vector3.one * 1.8f, 0.8f);
	}
}
