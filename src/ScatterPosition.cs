/*
 * On every enable after scenes are loaded, offsets the object by -1, 0 or +1 in x and y from its
 * first recorded local position, using the map's random generator.
 */
using UnityEngine;

public class ScatterPosition : MonoBehaviour
{
	private bool inited;
	private Vector3 originalPos;

	void OnEnable()
	{
		if (NanoMeta.scenesLoaded) {
			if (! inited) {
				inited = true;
				originalPos = transform.localPosition;
			}
			GameMap map = NanoMainLoop.instance.map;
			int dx = map.rnd.Next (3) - 1;
			int dy = map.rnd.Next (3) - 1;
			transform.localPosition = originalPos + new Vector3 (dx, dy, 0);
		}
	}
}
