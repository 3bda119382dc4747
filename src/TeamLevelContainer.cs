/*
 * Shows a team level number on a background that changes every two levels. Levels 0-1 use sprite 0
 * and 2-3 use sprite 1, and higher levels are clamped to the last sprite.
 */
using UnityEngine;
using UnityEngine.UI;

// TeamLevelContainer

public class TeamLevelContainer : MonoBehaviour {
    public Text teamLevelLabel;
    public Image teamLevelBackgroundImage;
    public Sprite[] teamLevelBackgroundSprites;

    private readonly int levelsPerBackground = 2;

    public void ShowLevel(int level) {
        teamLevelLabel.text = level.ToString();
        var icon = Mathf.Clamp(level / levelsPerBackground, 0, teamLevelBackgroundSprites.Length - 1);
        teamLevelBackgroundImage.sprite = teamLevelBackgroundSprites[icon];
    }
}
