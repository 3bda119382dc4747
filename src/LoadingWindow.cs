/*
 * Loading screen that shows a random tip and a progress bar that fills over minimumLoadingTime,
 * measured in unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingWindow : PanelWindow
{
	public static LoadingWindow instance;

	public Slider loadingSlider;
	public Text hintLabel;

	public float minimumLoadingTime = 1f;

	float time;
	static int lastHintIndex;
	static readonly int LAST_HINT = 45;

	public override void Prepare()
	{
		instance = this;
		// -1 matches no tip index, so any valid tip can be chosen first.
		lastHintIndex = -1;
		base.Prepare();
	}

	void LateUpdate()
	{
		// Progress is elapsed time over the minimum, for example 0.5s of 1s gives 0.5, clamped to
		// 1.
		loadingSlider.value = Mathf.Clamp01((Time.unscaledTime - time) / minimumLoadingTime);
	}



	protected override void ExtraShow()
	{
		time = Time.unscaledTime;
		loadingSlider.value = 0;
		hintLabel.text = NextHint();
		Time.timeScale = 1;
	}

	public string NextHint()
	{
		var idx = lastHintIndex;
		// Draws again until the index differs from the last tip and has a localisation key.
		while (idx == lastHintIndex || !LS.HasKey("tip." + idx))
		{
			idx = PUtils.Rnd(1, LAST_HINT);
		}
		lastHintIndex = idx;

		return LS.Get("tip." + idx);
	}

	public float TimeUntilMinimumPassed()
	{
		// Time still needed: shown at 10.0, now 10.3, minimum 1 gives 0.7; never negative.
		return Mathf.Max(0, (time + minimumLoadingTime) - Time.unscaledTime);
	}
}
