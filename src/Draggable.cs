/*
 * Lets an inventory icon be dragged out of a scroll list while the list can still scroll. Until a
 * drag starts, drag events are passed on to the ScrollRect. A copy of the icon starts following
 * the pointer once the pointer has moved more than 50 units up from the press, or at once when
 * there is no ScrollRect. The copy is destroyed when the drag ends. Init must run first, because
 * it reads the hero that Droppable later takes from this component.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// Draggable component for VfG. Helps make an item draggable in ui, for example in the inventory.
/// </summary>
public class Draggable : MonoBehaviour, IPointerClickHandler, IDragHandler, IEndDragHandler, IBeginDragHandler
{
    #region Temp Variables
    private ScrollRect scrollRect;
    private RectTransform draggingRT;
    private CanvasGroup canvasGroup;
    private bool dragging;
    private float avgSpeed;
    private Action<int> startDragAction;
    /// <summary>
    /// Cleared by DontStartDragAnymore; a drag already in progress keeps running.
    /// </summary>
    private bool allowNewDrags = true;
    int index = -1;
    #endregion

    #region Properties
    public NanoBotModel hero { get; private set; }
    #endregion

    public void Init(ScrollRect scrollRect = null, int index = -1, Action<int> startDragAction = null)
    {
        this.scrollRect = scrollRect;
        this.index = index;
        this.startDragAction = startDragAction;
        this.allowNewDrags = true;
        this.hero = GetComponent<InventoryIcon>().item;
    }

    public void DontStartDragAnymore()
    {
        this.allowNewDrags = false;
    }

    public void OnPointerClick(PointerEventData data)
    {
    }

    public void OnBeginDrag(PointerEventData data)
    {
        if (this.scrollRect != null)
        {
            this.scrollRect.OnBeginDrag(data);
        }
    }

    public void OnDrag(PointerEventData data)
    {
        if (dragging)
        {
            UpdateDraggingPosition(data);
        }
        else
        {
            if (this.scrollRect != null)
            {
                this.scrollRect.OnDrag(data);
            }
            // Only upward movement counts, since degree is the signed vertical distance from the
            // press. A sideways or downward drag keeps scrolling the list.
            float degree = data.position.y - data.pressPosition.y;
            if (degree > 50 || this.scrollRect == null)
            {
                // drag start
                if (allowNewDrags)
                {
                    // StartDraggingIcon sets dragging, so the copy is created once per drag and
                    // later events only move it.
                    StartDraggingIcon(data);
                }
            }
        }
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (this.scrollRect != null)
        {
            this.scrollRect.OnEndDrag(data);
        }
        // Only the copy is destroyed here; the original icon never moves.
        if (this.dragging)
        {
            this.dragging = false;
            Destroy(draggingRT.gameObject);
        }
    }

    private void UpdateDraggingPosition(PointerEventData data)
    {
        // The copy is offset from the pointer by half its size; a 100x80 copy with the pointer at
        // (500,300) is placed at (450,260).
        Vector3 position = new Vector3(data.position.x - draggingRT.sizeDelta.x / 2f,
                                       data.position.y - draggingRT.sizeDelta.y / 2f);
        draggingRT.position = position;
    }

    private void StartDraggingIcon(PointerEventData data)
    {
        // The copy is parented two levels up rather than under the icon's own parent.
        GameObject draggingIcon = PUtils.CleanInstantiate(gameObject, transform.parent.parent, false);
        this.draggingRT = draggingIcon.GetComponent<RectTransform>();

        // make sure the dragging icon doesn't block anything below
        this.canvasGroup = this.draggingRT.gameObject.GetComponent<CanvasGroup>();
        if (this.canvasGroup == null)
        {
            this.canvasGroup = this.draggingRT.gameObject.AddComponent<CanvasGroup>();
        }
        // Raycasts pass through the copy, so the drop target under the pointer receives the drop
        // instead of the copy.
        this.canvasGroup.blocksRaycasts = false;

        UpdateDraggingPosition(data);

        this.dragging = true;

        // index is the value given to Init, which is -1 by default.
        if (startDragAction != null)
            startDragAction(index);
    }
}
