/*
 * Writes the given metal and shard amounts into their two labels as plain numbers.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarpGoalNode : MonoBehaviour
{
	// Inspector
	public Text metalLabel;
	public Text shardsLabel;

	public void Init(int metal, int shards)
	{
		metalLabel.text = metal.ToString();
		shardsLabel.text = shards.ToString();
	}
}
