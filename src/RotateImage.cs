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
		// Uses the direction field nowhere, so rotation always follows the sign of
		// fullRoundInSeconds; scaled time stops it while paused.
		float amount = 360f * Time.deltaTime / fullRoundInSeconds;

		transform.Rotate(new Vector3(0,0, amount));
	}
}
