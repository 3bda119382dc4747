/*
 * Shows a 3-2-1 countdown on its Text, one number every half second through Invoke, then hides
 * itself and calls CountdownDone on the map. Each enable restarts the countdown and cancels
 * pending calls.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class CountdownLabel : MonoBehaviour {

	Text myText;
	int nro;

	static readonly float delayBetweenNumbers = .5f;
	static readonly int countdownFrom = 3;

	public CountdownLabel() {
	}

	void OnEnable() {
		if (myText == null) {
			myText = gameObject.GetComponent<Text>();
		}
		nro = countdownFrom;
		CancelInvoke();
		CountDown();
	}

	void CountDown() {
		if (nro < 1) {
			gameObject.SetActive(false);
			NanoMainLoop.instance.map.CountdownDone();
		} else {
			myText.text = nro.ToString();
			nro--;
			Invoke("CountDown", delayBetweenNumbers);
		}
	}
}
