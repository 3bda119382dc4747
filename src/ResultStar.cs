/*
 * Shows one result star after a battle. InitForShow records whether the star was held before and
 * must run before UpdateState. UpdateState then lights the regained overlay for a star held
 * before, or the improved overlay otherwise; a false gain changes nothing.
 */
using UnityEngine;

// Result star - star shown based on battle result.

public class ResultStar : MonoBehaviour {
    public GameObject oldStar;
    public GameObject improvedStar;
    public GameObject regainedStar;

    private bool wasBefore;

    public void InitForShow(bool hadBefore) {
        wasBefore = hadBefore;
        oldStar.SetActive(hadBefore);
        improvedStar.SetActive(false);
        regainedStar.SetActive(false);
    }

    public void UpdateState(bool gained) {
        if (gained) {
            if (wasBefore) {
                regainedStar.SetActive(true);
            }
            else {
                improvedStar.SetActive(true);
            }
        }
    }
}
