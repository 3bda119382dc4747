/*
 * Activates only the graphic for the given world; the multi-world number uses the last entry and
 * out-of-range numbers use the first.
 */
using UnityEngine;

public class PlanetGraphics : MonoBehaviour
{
	public GameObject[] worldGraphics;

	public void Init(int worldNo)
	{
		if (worldNo == Config.Map.MULTI_WORLD_NO)
		{
			worldNo = worldGraphics.Length - 1;
		}
		if (worldNo >= worldGraphics.Length || worldNo < 0)
		{
			worldNo = 0;
		}
		for (int i = 0; i < worldGraphics.Length; i++)
		{
			worldGraphics[i].SetActive(i == worldNo);
		}
	}
}
