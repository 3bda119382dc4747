/*
 * Coupon entry popup: each show clears the input state, and a submitted code must parse as an int.
 * Processing is shown and the input hidden, then CheckCode runs 3 s later through Invoke.
 */
using UnityEngine; 
using UnityEngine.UI;
	
public class CouponPopup : PanelWindow 
{
	public InputField couponInputField;
	public Text responseCodeLabel;
	public Text errorLabel;
	public GameObject processingContent;
	private int code = 0;
	    
	protected override void ExtraShow()
	{
		PrepareToEnterCode(string.Empty);
	}
	private void PrepareToEnterCode(string errorText = "")
	{
		responseCodeLabel.text = string.Empty;
		errorLabel.text = errorText;
		processingContent.SetActive(false);
		couponInputField.gameObject.SetActive(true);
		this.code = 0;
		if (NanoMeta.debugLogging) Debug.Log("Coupon for " + master.meta.MyIdentifier());

	}

	public void EditBeingDone()
	{
		errorLabel.text = string.Empty;
	}

	public void EnterCouponDone()
	{
		string enteredCode = couponInputField.text;
		try
		{
			// Text that does not parse lands in the catch block and shows the bad-code message.
			this.code = int.Parse(enteredCode);
			processingContent.SetActive(true);
			couponInputField.gameObject.SetActive(false);
			Invoke("CheckCode", 3f);
		}
		catch (System.Exception e)
		{
			Debug.Log("Code enter failed: " +e);
			PrepareToEnterCode(LS.Get("w.coupon.text.bad_code"));
		}
	}

	private void CheckCode()
	{
		int prize = 0;
		if (this.code > 0 && prize > 0)
		{
			this.code = 0;
			master.popups.Pop(PopupId.none);
		}
		else PrepareToEnterCode(LS.Get("w.coupon.text.wrong_code"));
	}

	public void HelpShiftClicked()
	{
		master.popups.Show(PopupId.help, false);
	}
}
