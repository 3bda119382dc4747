using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A list of like items under one parent, such as icons or rows. The first child is the template
/// and also the first item; further items are clones of it. Items in use are active; Clear hides
/// them so that they are reused by the next GetNewObject or Create.
/// </summary>
public class Collection : MonoBehaviour {

	// In order, the template first. Kept here rather than read from the children, since an item
	// may be moved under another parent (MapNodeContainer places map nodes in its own slots).
	List<GameObject> items;

	List<GameObject> Items() {
		if (items == null) {
			items = new List<GameObject>();
			foreach (Transform child in transform) {
				items.Add(child.gameObject);
			}
		}
		// Items destroyed by someone else are no longer ours.
		items.RemoveAll(item => item == null);
		if (items.Count == 0) {
			// No child yet: a new one becomes the template; Template adds the component asked for.
			GameObject go = new GameObject(name + " item");
			go.transform.SetParent(transform);
			items.Add(go);
		}
		return items;
	}

	GameObject Template<T>() where T : Component {
		GameObject template = Items()[0];
		if (template.GetComponent<T>() == null) {
			template.AddComponent<T>();
		}
		return template;
	}

	public T GetFirstObject<T>() where T : Component {
		return Template<T>().GetComponent<T>();
	}

	/// <summary>
	/// The first hidden item, shown again, or else a new clone of the template.
	/// </summary>
	public T GetNewObject<T>() where T : Component {
		GameObject template = Template<T>();
		foreach (GameObject item in items) {
			if (!item.activeSelf) {
				item.SetActive(true);
				return item.GetComponent<T>();
			}
		}
		GameObject clone = Instantiate(template, transform);
		clone.SetActive(true);
		items.Add(clone);
		return clone.GetComponent<T>();
	}

	/// <summary>
	/// Exactly count items in use, the template first; destroyOthers as in Clear.
	/// </summary>
	public T[] Create<T>(int count = 1, bool destroyOthers = false) where T : Component {
		Clear(destroyOthers);
		T[] result = new T[count];
		for (int i = 0; i < count; i++) {
			result[i] = GetNewObject<T>();
		}
		return result;
	}

	/// <summary>
	/// Hides every item; destroyClones destroys the clones instead, so that only the (hidden)
	/// template is left.
	/// </summary>
	public void Clear(bool destroyClones = false) {
		List<GameObject> list = Items();
		for (int i = list.Count - 1; i >= 0; i--) {
			if (destroyClones && i > 0) {
				Destroy(list[i]);
				list.RemoveAt(i);
			} else {
				list[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// The items in use, in order.
	/// </summary>
	public T[] GetCollection<T>() where T : Component {
		Template<T>();
		List<T> result = new List<T>();
		foreach (GameObject item in items) {
			if (item.activeSelf) {
				result.Add(item.GetComponent<T>());
			}
		}
		return result.ToArray();
	}

	public int GetCount() {
		int count = 0;
		foreach (GameObject item in Items()) {
			if (item.activeSelf) {
				count++;
			}
		}
		return count;
	}
}
