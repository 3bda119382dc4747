using UnityEngine;

/// <summary>
/// Operation of donating hacks to the alliance.
/// </summary>
public struct DonateOp {
	/// <summary>
	/// Which hack part to donate and how many.
	/// </summary>
	public int hackPartNo;
	public int amount;

	public DonateOp(int hackPartNo, int amount) {
		this.hackPartNo = hackPartNo;
		this.amount = amount;
	}
}
