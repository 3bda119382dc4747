/*
 * Holds inspector-set colours for amount text, titan role icons, locked planets and threat levels.
 */
using UnityEngine;

public class NanoStyles : MonoBehaviour {
    // Styles
    public Color goodAmountText;
    public Color neutralAmountText;
    public Color badAmountText;
    public Color positive;
    public Color goodTitanRoleIcon;
    public Color lockedPlanetColor;

    public Color greenThreatColor;
    public Color orangeThreatColor;
    public Color redThreatColor;
}
