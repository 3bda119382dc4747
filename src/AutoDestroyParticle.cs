using UnityEngine;

/// <summary>
/// Destroys its object when its particle system has finished: one that does not loop is done
/// duration seconds after it starts; one that loops plays until someone else removes it.
/// </summary>
public class AutoDestroyParticle : MonoBehaviour {
	// Unity's default particle system duration.
	static readonly float DURATION = 5f;

	void Start() {
		ParticleSystem ps = GetComponent<ParticleSystem>();
		if (ps != null && !ps.loop) {
			Invoke("Finished", DURATION);
		}
	}

	void Finished() {
		Destroy(gameObject);
	}
}
