using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Difficulty indicator component for VfG. A difficulty indicator displays the difficulty degree of an hackpile, a dig site or a matchmaking multiplayer battle. 
/// Also known as “Threat Pulse” indicator.
/// </summary>
public class DifficultyIndicator : MonoBehaviour
{
    #region Temp Variables
    public GameObject noKnowledgeContainer;
    public GameObject greenHilite;
    public GameObject orangeHilite;
    public GameObject redHilite;
    public Slider difficultySlider;
    public Image indicator;
    #endregion
    
    /// <summary>
    /// Initializes the threat pulse. Without usable thresholds the "no knowledge" content is shown.
    /// At or above the green threshold the pulse is green, below the red threshold it is red, otherwise orange.
    /// </summary>
    /// <param name="powerLevel">the power level to rate</param>
    /// <param name="greenThreshold">power level from which the pulse shows green</param>
    /// <param name="redThreshold">power level below which the pulse shows red</param>
    public void Init(int powerLevel, int greenThreshold, int redThreshold)
    {
        // Data only counts as usable when redThreshold is positive and greenThreshold is at least
        // redThreshold.
        bool haveData = redThreshold > 0 && !(greenThreshold < redThreshold);

        noKnowledgeContainer.SetActive(!haveData);
        difficultySlider.gameObject.SetActive(haveData);

        if (haveData)
        {
            greenHilite.SetActive(powerLevel >= greenThreshold);
            redHilite.SetActive(powerLevel < redThreshold);
            // The three highlights don't overlap: green is at or above green, red is below red,
            // orange is in between.
            orangeHilite.SetActive(powerLevel < greenThreshold && !(powerLevel < redThreshold));
            
            NanoMainLoop master = NanoMainLoop.instance;
            if (NanoMeta.debugLogging)
            {
                Debug.Log(" ---- difficulty " + redThreshold + "/" + greenThreshold + " vs " + powerLevel);
            }
            float proportion = 0;
            if (powerLevel >= greenThreshold)
            {
                // green
                this.indicator.color = master.styles.greenThreatColor;
                // The green band fills the bottom third of the slider. Example: green 50 gives a
                // ceiling of 100; power 75 gives (1/3)*25/50 ≈ 0.167. A green threshold at or past
                // the ceiling of 160 leaves no band, so the slider is at the bottom.
                float maxExpectedPowerLevel = Mathf.Min(greenThreshold * 2.0f, 160.0f);
                if (maxExpectedPowerLevel > greenThreshold)
                    proportion = (1.0f / 3.0f) * (maxExpectedPowerLevel - powerLevel) / (maxExpectedPowerLevel - greenThreshold);
            }
            else if (powerLevel < redThreshold)
            {
                // red
                this.indicator.color = master.styles.redThreatColor;
                // The red band covers the top third. Example: red 40 with power 20 gives 2/3 +
                // (1/3)*0.5 ≈ 0.833.
                proportion = 2.0f / 3.0f + (1.0f / 3.0f) * (redThreshold - powerLevel) / redThreshold;
            }
            else
            {
                // orange
                this.indicator.color = master.styles.orangeThreatColor;
                if (greenThreshold > redThreshold)
                {
                    // The orange band is the middle third, rising as power drops toward red.
                    proportion = 1.0f / 3.0f + (1.0f / 3.0f) * (greenThreshold - powerLevel) / (greenThreshold - redThreshold);
                }
                else
                {
                    // Equal thresholds would divide by zero here, so the slider is set to the
                    // middle.
                    proportion = 0.5f;
                }
            }
            // A power above the green ceiling would go negative, so the result is clamped to 0..1.
            difficultySlider.value = Mathf.Clamp01(proportion);
        }

    }
}
