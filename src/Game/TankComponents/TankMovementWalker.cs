using Utilities.Extensions;

using UnityEngine;

namespace Game.TankComponents
{
	/// <summary>
	/// Walker model: steers velocity directly toward the input and faces the move direction.
	/// </summary>
	[AddComponentMenu("Tank Movement/Walker")]
	public class TankMovementWalker : TankMovement
	{
		public override Vector2 UpdateMovement(Vector2 moveInput, int deltaTimeMS)
		{
			if (deltaTimeMS == 0)
				return Vector2.zero;
			
			float deltaTime = deltaTimeMS * 0.001f;
			
			float currentSpeed = velocity.magnitude;
			
			if (!moveInput.IsNearlyZero())
			{
				// we testing movement so we want to move to the direction we want
				Vector2 desiredDirection = moveInput.normalized;
				
				// setup the velocity we want to change by normalizing our current velocity, we'll have to figure shit out from there
				// there is the special case where the currentSpeed is 0, but at some point this V2 will be normlized so be careful if you divide by it
				Vector2 desiredDeltaVelocity;
				// Current velocity is mapped into normalized space by undoing the acceleration
				// exponent, so the step below is linear in time.
				if (currentSpeed > 0f)
					desiredDeltaVelocity = (velocity / currentSpeed) * Mathf.Pow(currentSpeed / stats.maxVelocity, (1f / accelerationSettings.accelerationExponent));
				else
					desiredDeltaVelocity = Vector2.zero;
				
				// the desired direction change
				Vector2 directionChange = desiredDirection - desiredDeltaVelocity;

				// if we want to make a change
				if (!directionChange.IsNearlyZero())
				{
					// normalize it to 1/amount of time we're moving
					Vector2 directionDelta = directionChange.normalized * (deltaTime / accelerationSettings.timeToMaxVelocity);

					// but only move as far as we need to and no further, cap it
					if (directionChange.x > 0f)
						directionDelta.x = Mathf.Min(directionChange.x, directionDelta.x);
					else
						directionDelta.x = Mathf.Max(directionChange.x, directionDelta.x);

					if (directionChange.y > 0f)
						directionDelta.y = Mathf.Min(directionChange.y, directionDelta.y);
					else
						directionDelta.y = Mathf.Max(directionChange.y, directionDelta.y);

					desiredDeltaVelocity += directionDelta;

					if (!desiredDeltaVelocity.IsNearlyZero())
					{
						float desiredMovementMagnitude = desiredDeltaVelocity.magnitude;
						// The exponent is reapplied to return to real speed, e.g. magnitude 0.5
						// with exponent 2 gives 0.25 of maxVelocity.
						velocity = (desiredDeltaVelocity / desiredMovementMagnitude) * Mathf.Pow(desiredMovementMagnitude, accelerationSettings.accelerationExponent) * stats.maxVelocity;
					}
					else
					{
						velocity = Vector2.zero;
					}
				}
			}
			else if (!Mathf.Approximately(currentSpeed, 0f))
			{
				// With no input, the speed decays along the deceleration curve while direction is
				// kept.
				float normalizedForwardVelocity = Mathf.Pow(currentSpeed / this.stats.maxVelocity, (1f / this.accelerationSettings.decelerationExponent));
				normalizedForwardVelocity = Mathf.Pow(Mathf.Max(normalizedForwardVelocity - (deltaTime / accelerationSettings.timeToZeroVelocity), 0f), accelerationSettings.decelerationExponent);
				this.velocity = (this.velocity / currentSpeed) * (normalizedForwardVelocity * stats.maxVelocity);
			}
			
			Vector2 finalMove = velocity * deltaTime;
			// Facing only updates on real motion, so a stopped walker keeps its last heading.
			if (!finalMove.IsNearlyZero())
				transform.rotation = Quaternion.LookRotation(Vector3.forward, finalMove.normalized);
			
			return finalMove;
		}
	}
}
