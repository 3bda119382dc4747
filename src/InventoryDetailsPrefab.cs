/*
 * Shows only the tier animator at the given index; Upgrade also fires its upgrade trigger and
 * returns it so the caller can follow that animation.
 */
using UnityEngine;

public class InventoryDetailsPrefab : MonoBehaviour {
	public Animator[] levelAnimators;

	public void ShowLevel(int tier) {
		for (int i = 0; i < levelAnimators.Length; i++) levelAnimators[i].gameObject.SetActive(i == tier);
	}
	public Animator Upgrade(int newTier) {
		for (int i = 0; i < levelAnimators.Length; i++) levelAnimators[i].gameObject.SetActive(i == newTier);
		levelAnimators[newTier].SetTrigger("upgrade");
		return levelAnimators[newTier];
	}
}
