using UnityEngine;

/// <summary>
/// Spins around Z at one full turn per fullRoundInSeconds, e.g. 72 degrees a second at 5 s.
/// </summary>
public class RotateImage : MonoBehaviour
{
	public enum Direction
	{
		counterClockwise = -1,
		none = 0,
		clockwise = 1
	}
	public Direction direction = Direction.clockwise;
	public float fullRoundInSeconds = 5.0f;

	void Update()
	{
		// The direction's value (1, -1 or 0) gives the sense of the turn, or none; scaled time
		// stops it while paused.
		float amount = (int)direction * 360f * Time.deltaTime / fullRoundInSeconds;

		transform.Rotate(new Vector3(0,0, amount));
	}
}
