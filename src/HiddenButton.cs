/*
 * Forwards a click to the callback given in Init, passing the index stored with it.
 */
using UnityEngine;
using System;

public class HiddenButton : MonoBehaviour {
	Action<int> onClick;
	int index;

	public void Init(Action<int> onClick, int index) {
		this.onClick = onClick;
		this.index = index;
	}
	public void Clicked() {
		onClick(index);
	}
}
