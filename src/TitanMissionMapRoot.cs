/*
 * Root of a titan mission map scene. It switches to the boot scene if the game core is missing,
 * and reports map load and intro completion to the combat window. It also shakes the rendering
 * camera for shots and hits.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The root of the Titan Boss battlefield map thing.
/// </summary>
public class TitanMissionMapRoot : MonoBehaviour {

	public Camera renderingCamera;
	public Camera iconPositionCamera;

	public GameObject[] positions;

	CameraShake cameraShake;

	void Awake() {
		if(NanoMeta.instance == null) {
			Debug.Log("Loading HUD and game core...");
			Application.LoadLevel("nano-boot");
		}

		cameraShake = renderingCamera.gameObject.GetComponent<CameraShake>();
	}

	void Start() {
		TitanMissionCombatWindow.instance.MapLoaded(this);
	}

	public void CameraIntroAnimationDone() {
		TitanMissionCombatWindow.instance.CameraIntroAnimationDone();
	}

	public void ShakeCameraForShot() {
		// A first shake, then a second one with smaller values 0.2 seconds later.
		cameraShake.Shake(1.8f, 0.5f);

		StartCoroutine(LongShake());
	}

	IEnumerator LongShake() {
		yield return new WaitForSeconds(0.2f);
		cameraShake.Shake(0.3f, 0.01f);
	}

	public void ShakeCameraForHit() {
		cameraShake.Shake(2f, 0.4f);
	}

}
