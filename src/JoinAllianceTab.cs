/*
 * Drives the join/create alliance tab: it lists recommended alliances and checks a typed name
 * before creation is allowed. Refresh must run before the other handlers, because it sets the
 * master reference they use. The name check is asynchronous: CheckCurrentName sends a request, and
 * the answer comes back through NameCheckDone, which turns the create button on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class JoinAllianceTab : MonoBehaviour
{
	public Text allianceNameInput;
	public Text newAllianceCostLabel;
	public GameObject nameAvailable;
	public GameObject nameUnavailable;
	public GameObject loadingRecommended;
	public Collection allianceRowsCollection;
	public NanoButton createButton;

	NanoMainLoop master;

	public void Refresh()
	{
		master = NanoMainLoop.instance;

		newAllianceCostLabel.text = Config.MetaBalance.newAllianceCost.ToString();
		nameUnavailable.SetActive(false);

		// A null list means the recommendations have not arrived yet, so a loading indicator is
		// shown and PopulateRecommended is expected to be called later.
		if (master.alliances.recommended != null)
		{
			PopulateRecommended();
		}
		else
		{
			allianceRowsCollection.gameObject.SetActive(false);
			loadingRecommended.SetActive(true);
		}

		if (allianceNameInput.text != string.Empty)
		{
			CheckCurrentName();
		}
		else
		{
			EmptyNameResponse();
		}
	}

	public void PopulateRecommended()
	{
		master = NanoMainLoop.instance;
		allianceRowsCollection.gameObject.SetActive(true);
		loadingRecommended.SetActive(false);
		allianceRowsCollection.Clear();

		for (int i = 0; i < master.alliances.recommended.Count; i++)
		{
			var a = master.alliances.recommended[i];
			var row = allianceRowsCollection.GetNewObject<AllianceInfoRow>();
			// Rows are ranked starting at 1 in list order.
			row.Init(i + 1, a);
		}
	}

	public void CreateAlliance()
	{
		// Tokens are deducted before the creation request is sent; if that fails, the
		// out-of-tokens popup opens.
		if (master.pdata.UseTokens(Config.MetaBalance.newAllianceCost, AnalyticsHub.SINK_CREATE_GUILD))
			master.alliances.InitiateCreateAlliance(allianceNameInput.text, 1);
		else
			master.popups.Show(PopupId.outOfTokens);
	}

	public void CreateClicked()
	{
		ConfirmGenericPopup.instance.Activate(
			LS.Get("w.createalliance.title.new_alliance"),
			LS.Format("w.createalliance.text.called_X", allianceNameInput.text),
			CreateAlliance,
			Config.MetaBalance.newAllianceCost
		);
	}

	public void StartedTyping()
	{
		// The create button stays disabled while the player is still typing.
		EmptyNameResponse();
	}

	void EmptyNameResponse()
	{
		nameAvailable.SetActive(false);
		nameUnavailable.SetActive(false);
		createButton.SetHighlighted(false);
		createButton.SetEnabled(false);
	}

	public void StoppedTypingAllianceName()
	{
		CheckCurrentName();
	}

	void CheckCurrentName()
	{
		// Names of 3 or more characters are sent for a server check, with the button disabled
		// until NameCheckDone answers; for example "ab" is rejected at once as unavailable.
		if (allianceNameInput.text.Length >= 3)
		{
			EmptyNameResponse();
			master.alliances.InitiateIsNameOkay(allianceNameInput.text);
		}
		else
		{
			NameCheckDone(false);
		}
	}

	public void NameCheckDone(bool valid)
	{
		nameAvailable.SetActive(valid);
		nameUnavailable.SetActive(!valid);
		createButton.SetEnabled(valid);
		createButton.SetHighlighted(valid);
	}
}
