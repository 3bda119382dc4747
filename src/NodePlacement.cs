using UnityEngine;

/// <summary>
/// A slot for a map node in a MapNodeContainer.
/// </summary>
public class NodePlacement : MonoBehaviour {
	/// <summary>
	/// Puts the node in this slot. A null node leaves the slot empty: the nodes not in use have
	/// already been hidden by their Collection.
	/// </summary>
	public void Assign(NewMapNode node) {
		if (node == null) {
			return;
		}
		node.transform.SetParent(transform);
		node.transform.localPosition = Vector3.zero;
	}
}
