/*
 * Receives UI drops and reports the dropped hero, along with this slot's index, through
 * droppedAction, which Init sets.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Droppable component for VfG. Helps make an ui item droppable.
/// </summary>
public class Droppable : MonoBehaviour, IDropHandler
{
    public Action<int, NanoBotModel> droppedAction;
    public int index;

    public void Init(int index, Action<int, NanoBotModel> droppedAction)
    {
        this.index = index;
        this.droppedAction = droppedAction;
    }

    public void OnDrop(PointerEventData data)
    {
        Draggable draggable = data.pointerDrag.GetComponent<Draggable>();
        // A drop from an object without a Draggable, or whose Draggable has no hero, is ignored.
        if (draggable != null && draggable.hero != null)
        {
            droppedAction(index, draggable.hero);
        }
    }
}
