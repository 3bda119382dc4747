/*
 * Places a dot at a grid position in local units and records the turn it was set; Refresh updates
 * only that turn.
 */
using UnityEngine;

public class TargetingDot : MonoBehaviour
{
	public Pos pos { get; private set; }
	public int turn { get; private set; }

	public void SetPosition(Pos pos, int turn)
	{
		gameObject.SetActive (true);
		this.pos = pos;
		this.turn = turn;
		transform.localPosition = new Vector3 (pos.x, pos.y, 0);
	}

	public void Refresh(int turn)
	{
		this.turn = turn;
	}
}
