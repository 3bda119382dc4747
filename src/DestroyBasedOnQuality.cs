/*
 * Destroys its GameObject on Awake when the quality level matches the configured one.
 */
using UnityEngine;

public class DestroyBasedOnQuality : MonoBehaviour {

	public NanoQuality.NanoQualityLevel qualityWhenToDestroy;

	void Awake() {
		if (NanoQuality.qualityLevel == qualityWhenToDestroy) {
			Destroy(gameObject);
		}
	}

}
