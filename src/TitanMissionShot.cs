/*
 * Plays one shot at a target. Init stores the target, slot index and hit flag and starts a
 * coroutine. The coroutine flies a trail to the target, explodes after timeToExplode, tells
 * TitanMissionCombatWindow about a hit and destroys this object after explosionTimeToEnd.
 */
using UnityEngine;
using System.Collections;

public class TitanMissionShot : MonoBehaviour
{
	public Vector3 trailStartPosition;
	public float trailTime;
	public iTween.EaseType trailSpeedCurve;
	public float timeToExplode;
	public float explosionTimeToEnd;

	public GameObject trailPrefab = null;
	public GameObject explosionHitPrefab = null;
	public GameObject explosionMissPrefab = null;

	private GameObject target = null;
	private int posIndex = 0;
	private bool hit = false;

	public void Init (GameObject target, int posIndex, bool hit)
	{
		this.target = target;
		this.posIndex = posIndex;
		this.hit = hit;
		StartCoroutine(PlayAnimation());
	}

	private IEnumerator PlayAnimation()
	{
		GameObject trail = Instantiate (trailPrefab, trailStartPosition, Quaternion.identity) as GameObject;
		trail.transform.SetParent (transform);
		// The trail heads to where the target is at this moment; later target movement is not
		// followed.
		iTween.MoveTo (trail, iTween.Hash (
			"position", target.transform.position,
			"time", trailTime,
			"easetype", trailSpeedCurve
		));
		// timeToExplode is independent of trailTime, so the explosion can come before or after the
		// trail arrives.
		yield return new WaitForSeconds (timeToExplode);
		// Stopping the particle system ends emission; the trail, parented to this object, is
		// destroyed along with it.
		trail.GetComponent<ParticleSystem> ().Stop ();
		GameObject explosion = PUtils.CleanInstantiate (hit ? explosionHitPrefab : explosionMissPrefab, transform);
		explosion.transform.position = target.transform.position;
		if (hit) {
			// Only hits are reported, by slot index; a miss just shows the miss explosion.
			TitanMissionCombatWindow.instance.TargetHit(posIndex);
		}
		yield return new WaitForSeconds (explosionTimeToEnd);
		Destroy (gameObject);
	}
}
