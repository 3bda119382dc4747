/*
 * Holds inspector references to sector display objects and two tuning values; it has no behaviour
 * of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class SectorInterface : MonoBehaviour
{
	public GameObject sectorLeft;
	public GameObject sectorRight;
	public GameObject sectorWidth;
	public GameObject sectorMaster;

	public float setAngleOfDamage;
	public float setRange;
}
