using UnityEngine;

// ScrollToTarget - scroll a view port so that target is in the middle.

public class ScrollToTarget : MonoBehaviour {
    public RectTransform testTarget;
    public RectTransform scrollContent;

    public int offset;
    
    /// <summary>
    /// While testTarget is set, the content is repositioned every frame, overriding any other
    /// scrolling.
    /// </summary>
    private void Update() {
        if (testTarget != null) SetNewTarget(testTarget);
    }

    public void SetNewTarget(RectTransform target) {
        // Content moves against the target's y; e.g. target y -300 with offset 50 puts the content
        // at 350.
        scrollContent.anchoredPosition = new Vector2(scrollContent.anchoredPosition.x,
            -target.anchoredPosition.y + offset);
    }
}
