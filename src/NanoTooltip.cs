/*
 * Clicking this object opens the info overlay's tip with the localized text for textIdentifier.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NanoTooltip : MonoBehaviour, IPointerClickHandler
{
	public string textIdentifier;

	public void OnPointerClick(PointerEventData pevent)
	{
		NanoMainLoop.instance.infoOverlay.InitForTip(gameObject, LS.Get(textIdentifier));
	}
}
