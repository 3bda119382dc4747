using UnityEngine;

/// <summary>
/// Operation on a specific member of an alliance.
/// </summary>
public struct MemberOp {
	/// <summary>
	/// Kinds of action on an alliance member.
	/// </summary>
	public enum Op {
		kick,
		promote,
		demote
	}
	
	public Op op;
	public NanoOtherPlayer player;

	public MemberOp(Op op, NanoOtherPlayer player) {
		this.op = op;
		this.player = player;
	}
}
