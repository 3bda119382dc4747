/*
 * Lets a section be swiped sideways and then finishes the swipe by itself. While dragged, OnDrag
 * moves the rect by the pointer delta and records the direction. After release, Update eases it
 * back to center, or out to ±640 if CanProceed allows that direction. At ±640 it calls
 * SweepEndReached and jumps to the opposite side to slide back in. Every position change fades the
 * CanvasGroup and reports the offset in -1..1 through SweepShift. SetCallbacks must run first,
 * since the shift callback is called without a null check.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// SweepedSection

[RequireComponent(typeof (CanvasGroup))]
public class SweepedSection : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler {

    private RectTransform rect;
    private CanvasGroup canvas;

    private float prevX;
    private int dir;
    private bool dragged;

    public delegate bool CanProceed(int dir);
    public delegate void SweepEndReached(int dir);
    public delegate void SweepShift(float shift);
    
    private SweepEndReached endReached;
    private CanProceed canProceedCheck;
    private SweepShift shiftCallback;
    
    private readonly float minMax = 640f;
    private readonly float threshold = 20f;

    private void Awake (){
        rect = gameObject.GetComponent<RectTransform>();
        canvas = gameObject.GetComponent<CanvasGroup>();
    }

    void Update() {

        var x = rect.anchoredPosition.x;
        
        if (!dragged && endReached != null && canProceedCheck != null) {
            // Within 20 units of center the direction points back toward center, so a small offset
            // settles instead of sliding out.
            if (x > -threshold && x < 0) {
                dir = 1;
            }
            else if (x < threshold && x > 0) {
                dir = -1;
            }

            // Speed grows with distance: at x = 320 the step is 600 + 1250 = 1850 units per
            // second. It uses unscaled time, so it still moves when the time scale is zero.
            var step = (600f + 2500f * Mathf.Abs(x) / minMax) * Time.unscaledDeltaTime;
            if (x < 0f) {
                if (dir < 0 && canProceedCheck(dir)) {
                    x = Mathf.Max (x - step, -minMax);

                    // If we move too far to the "dark side", we need to "jump" to the "light side".
                    if (x == -minMax) {
                        endReached(dir);
                        // After the end callback the section reappears on the far side; with dir
                        // unchanged, the next frames take the other branch and ease it toward
                        // center.
                        x = minMax;
                    }
                }
                else {
                    dir = 1;
                    x = Mathf.Min(x + step, 0f);
                }
            }
            else if (x > 0f) {
                if (dir > 0 && canProceedCheck(dir)) {
                    x = Mathf.Min (x + step, minMax);
                    
                    // If we move too far to the "light side", we need to "jump" back to the "dark side".
                    if (x == minMax) {
                        endReached(dir);
                        x = -minMax;
                    }
                }
                else {
                    dir = -1;
                    x = Mathf.Max (x - step, 0f);
                }
            }
            rect.anchoredPosition = new Vector2 (x, rect.anchoredPosition.y);
        }

        if (x != prevX) {
            var shift = x / minMax;
            // For example x = -160 gives shift -0.25 and alpha 0.75.
            canvas.alpha = 1f - Mathf.Abs(shift);            
            shiftCallback(shift);
            prevX = x;
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        dragged = true;
    }

    public void OnDrag(PointerEventData eventData) {

        var deltaX = eventData.delta.x;
        
        if (deltaX > 0) dir = 1;
        else if(deltaX < 0) dir = -1;
        else dir = 0;
        
        rect.anchoredPosition = new Vector2 (rect.anchoredPosition.x + deltaX, rect.anchoredPosition.y);
    }

    public void OnEndDrag(PointerEventData eventData) {
        dragged = false;
    }

    public void SetCallbacks(CanProceed canProceedCb, SweepEndReached endReachedCb, SweepShift shiftCb) {
        canProceedCheck = canProceedCb;
        endReached = endReachedCb;
        shiftCallback = shiftCb;
    }
}
