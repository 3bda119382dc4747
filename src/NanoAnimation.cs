using UnityEngine;

/// <summary>
/// A bot sprite's clip animation. A clip plays while its animator bool of the same name is on;
/// the animator's "direction" integer holds the GridDir it faces.
/// </summary>
public class NanoAnimation : MonoBehaviour {
	public Animator animator;

	public string currentClip { get; private set; }

	public void PlayClip(string clipName) {
		StopCurrentClip();
		animator.SetBool(clipName, true);
		currentClip = clipName;
	}

	public void StopCurrentClip() {
		if (currentClip != null) {
			animator.SetBool(currentClip, false);
			currentClip = null;
		}
	}

	public void SetDirection(GridDir direction) {
		animator.SetInteger("direction", (int)direction);
	}
}
