/*
 * Base for main-menu tiles: SetLocked swaps normal and locked content and records the state that
 * subclasses test.
 */
using UnityEngine;

public class MenuTile : MonoBehaviour
{
	public GameObject normalContent;
	public GameObject lockedExtraContent;
	public GameObject hiliteContent;

	protected bool locked;

	protected void SetLocked (bool locked)
	{
		lockedExtraContent.SetActive (locked);
		normalContent.SetActive (! locked);
		this.locked = locked;
	}
	
	public virtual void Clicked()
	{
		master.nanoAudio.ButtonClicked(true);
	}

	private NanoMainLoop p_master;
	/// <summary>
	/// While NanoMainLoop.instance is null this keeps returning null and retries on every access.
	/// </summary>
	protected NanoMainLoop master
	{
		get {
			if (p_master == null) {
				p_master = NanoMainLoop.instance;
			}
			return p_master;
		}
	}
}
