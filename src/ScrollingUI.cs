/*
 * Scrolls a label sideways in a loop when its background is wider than this object's own rect.
 * StartScrolling resets the position and sets a five-frame delay. Update counts that delay down
 * and calls Init when it reaches 1. Init measures the width and, if needed, clones the background
 * once as a second strip placed right after the first. LateUpdate then moves both strips left each
 * frame, wrapping each one behind the other.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

// ScrollingUI

public class ScrollingUI : MonoBehaviour {
    public int speed = 25;

    public RectTransform bg;

    private RectTransform bgCopy;
    private Text label;

    private float width;
    private bool moving;
    private float framesDelay;

    string text;

    private void Update() {
        // Init runs on the frame framesDelay equals 1; after that the delay drops to 0 and stays
        // there, so Init runs once per StartScrolling.
        if (framesDelay == 1) Init();
        if (framesDelay > 0) framesDelay -= 1f;
    }

    private void SetLabel(string text) {
        if (NanoMeta.debugLogging) Debug.Log("===== set scroll text to " + text);
        this.text = text;
        if (label == null) label = bg.gameObject.GetComponentInChildren<Text>();
        if (label != null) label.text = text;
    }

    private void Init() {
        SetLabel(text);
        width = bg.sizeDelta.x;
        var viewport = GetComponent<RectTransform>();
        if (width > viewport.rect.width) {
            if (bgCopy == null) {
                var go = Instantiate(bg.gameObject);
                // The clone must not carry its own ScrollingUI, or it would try to scroll itself
                // too.
                Destroy(go.GetComponent<ScrollingUI>());
                go.transform.SetParent(transform);
                go.transform.localScale = Vector3.one;
                bgCopy = go.GetComponent<RectTransform>();
            }

            bgCopy.gameObject.SetActive(true);
            // The copy starts width - 1 to the right, overlapping the first strip by one unit.
            bgCopy.anchoredPosition = new Vector2(bg.anchoredPosition.x + width - 1f, bg.anchoredPosition.y);
            if (label != null) bgCopy.gameObject.GetComponentInChildren<Text>().text = text;

            moving = true;
        }
        else {
            if (bgCopy != null) bgCopy.gameObject.SetActive(false);
        }
    }

    private void LateUpdate() {
        if (moving) {
            UpdatePos(bg);
            UpdatePos(bgCopy);
        }
    }

    private void UpdatePos(RectTransform rt) {
        var dx = -speed * Time.deltaTime;
        var newx = rt.anchoredPosition.x + dx;
        // Once a strip's right edge passes x = 0, it jumps to width - 1 plus this frame's step,
        // behind the other strip. At the default speed of 25 that step is 25 units per second.
        if (newx + width > 0) {
            rt.anchoredPosition = new Vector2(newx, rt.anchoredPosition.y);
        }
        else {
            rt.anchoredPosition = new Vector2(width - 1f + dx, rt.anchoredPosition.y);
        }
    }

    public void StartScrolling(string text = "") {
        SetLabel(text);

        bg.anchoredPosition = Vector2.zero;
        if (bgCopy != null) bgCopy.gameObject.SetActive(false);

        moving = false;
        framesDelay = 5;
    }
}
