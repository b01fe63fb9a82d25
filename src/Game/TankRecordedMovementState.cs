/*
 * Plain movement records for a tank. The struct stamps a received input with its time, position,
 * rotation and velocity; the RecordedState subclass stores the same movement fields plus
 * fallVelocity.
 */
using UnityEngine;

namespace Game
{
	public struct TankReceivedInputState
	{
		public TankReceivedInputState (float time, Vector3 position, Quaternion rotation, Vector2 velocity)
		{
			this.time = time;
			this.position = position;
			this.rotation = rotation;
			this.velocity = velocity;
		}
		public float time;
		public Vector3 position;
		public Quaternion rotation;
		public Vector2 velocity;
	}
	
	public class TankRecordedMovementState : RecordedState<TankRecordedMovementState>
	{
		public Vector3 position;
		public Quaternion rotation;
		public Vector2 velocity;
		public float fallVelocity;
	}
}
