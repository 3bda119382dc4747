/*
 * Draws a one-cell cyan outline aligned with its grid cell.
 */
using UnityEngine;

public class PermanentScrap : MonoBehaviour {
	void OnDrawGizmos() {
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube(transform.position + MapRoot.gizmoOffset, new Vector3(1f, 1f, 0f));
	}
}
