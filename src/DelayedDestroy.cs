using UnityEngine;

/// <summary>
/// Destroys its object once the battle reaches turnToDestroy.
/// </summary>
public class DelayedDestroy : MonoBehaviour {
	public int turnToDestroy;

	void Update() {
		if (NanoMainLoop.instance.map.turn >= turnToDestroy) {
			Destroy(gameObject);
		}
	}
}
