/*
 * When the component starts, activates every direct child of its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActivateChildrenOnStart : MonoBehaviour {
    private void Start() {
        foreach (Transform child in transform) {
            child.gameObject.SetActive(true);
        }
    }
}
