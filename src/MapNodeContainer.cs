/*
 * Hands each map node to the placement slot at its index.
 */
using UnityEngine;

public class MapNodeContainer : MonoBehaviour {
	public NodePlacement[] nodePlaces;
	public void SetNode(int i, NewMapNode node) {
		nodePlaces[i].Assign(node);
	}
}
