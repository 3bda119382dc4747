using UnityEngine;

/// <summary>
/// Shakes its object (the camera) by a random offset that shrinks by decay each frame; when it has
/// died out the camera is back where it was.
/// </summary>
public class CameraShake : MonoBehaviour {
	Vector3 originalPosition;
	float intensity;
	float decay;

	/// <summary>
	/// A new shake replaces one still running, from the same resting position.
	/// </summary>
	public void Shake(float intensity, float decay) {
		if (this.intensity <= 0f) {
			originalPosition = transform.localPosition;
		}
		this.intensity = intensity;
		this.decay = decay;
	}

	void Update() {
		if (intensity <= 0f) {
			return;
		}
		intensity -= decay;
		if (intensity > 0f) {
			transform.localPosition = originalPosition + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * intensity;
		} else {
			transform.localPosition = originalPosition;
		}
	}
}
