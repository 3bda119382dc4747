using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Click relay component for VfG. A click relay helps forward clicks on the item in the inventory
/// </summary>
public class ClickRelay : MonoBehaviour, IPointerClickHandler
{
    #region Temp Variables
    private int index;
    private Action<int> callback;
    #endregion

    public void Init(int index, Action<int> callback)
    {
        // The index is fixed here and passed back unchanged on every click.
        this.callback = callback;
        this.index = index;
    }

    public void OnPointerClick(PointerEventData data)
    {
        // With no callback set, clicks are ignored.
        if (callback != null)
        {
            callback(index);
        }
    }
}
