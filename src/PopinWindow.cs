/*
 * Each time it is enabled, the object shrinks to zero, waits startDelay unscaled seconds, then
 * bounces to full scale over 0.7 s, ignoring time scale.
 */
using UnityEngine;

public class PopinWindow : MonoBehaviour
{
	public float startDelay;

	float delay;
	bool animStarted;

	void OnEnable()
	{
		transform.localScale = Vector3.zero;
		animStarted = false;
		iTween.Init(gameObject);
		delay = startDelay;
	}

	void Update()
	{
		if(delay > 0)
			delay -= Time.unscaledDeltaTime;
		else if(!animStarted) {
			animStarted = true;
			iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "islocal", true, "time", 0.7f, "ignoretimescale", true, "easetype", iTween.EaseType.easeOutBounce));
		}
	}
}
