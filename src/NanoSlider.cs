using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the fill width as a fraction of the width the fill has at Awake.
/// </summary>
public class NanoSlider : MonoBehaviour {
    // Assigned in prefab
    public RectTransform fillObject;
	
	// NOTE sizeDelta seem to return 0 in Awake, so I call this workaround in Awake (hopefully 2nd call doesn't since that multiplies the sizeDelta value)
	float fullSize = -1.0f;
	float cachedValue = -1.0f;
	void Awake() {
		fullSize = fillObject.sizeDelta.x;
		// Applies a value set before Awake, when fullSize was not yet known.
		if (cachedValue != -1.0f) {
			SetValue(cachedValue);
		}
	}
	
	public void SetValue(float value) {
		if (fullSize != -1.0f) {
			// Value 0.5 on a 200 wide fill gives width 100; values outside 0..1 are not clamped.
			fillObject.sizeDelta = new Vector2(value * fullSize, fillObject.sizeDelta.y);
		} else {
			cachedValue = value;	
		}
	}
}
