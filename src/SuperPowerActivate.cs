/*
 * Holds inspector references to pointer objects and a range object, with no logic.
 */
using UnityEngine;

public class SuperPowerActivate : MonoBehaviour {

	public GameObject[] Pointers;
	public GameObject range;
}
