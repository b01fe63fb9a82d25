using Game.TankComponents.Settings;

using Utilities.Extensions;

using UnityEngine;

namespace Game.TankComponents
{
	/// <summary>
	/// Car-like model: the body turns along a circle set by wheelbase and steering angle.
	/// </summary>
	[AddComponentMenu("Tank Movement/Turn Radius")]
	public class TankMovementTurnRadius : TankMovement
	{
		public Game.TankComponents.Settings.TurnRadius turnRadiusSettings;
		
		public float backWheelPosition;
		public float frontWheelPosition;
		
		
		public override Vector2 UpdateMovement(Vector2 moveInput, int deltaTimeMS)
		{
			// A zero tick returns no movement and leaves velocity as it was.
			if (deltaTimeMS == 0)
				return Vector2.zero;
			
			float deltaTime = deltaTimeMS * 0.001f;

			Vector2 localVelocity = transform.InverseTransformDirection(velocity);
			
			float slippageSpeed = stats.maxVelocity * turnRadiusSettings.maximumSlippageVelocityRatio;
			if (slippageSpeed > 0f)
			{
				// calculate the normalized value of our current sideways slippage speed (ie. exponents applied)
				float normalizedSlippageSpeed = Mathf.Pow(Mathf.Abs(localVelocity.x / slippageSpeed), (1f / turnRadiusSettings.slippageVelocityExponent));
				
				// reverse the exponegt on the normalized current slippage speed and subtract the amount of time that has passed
				// NOTE: we subtract normalized amounts because we don't want to apply the concepts of the perceived slope of the curve
				//       this allows a tread to have steep acceleration but still slip a little at speed, or to accelerate while not sliping, or other interesting effects
				normalizedSlippageSpeed = Mathf.Pow(Mathf.Max(normalizedSlippageSpeed - (deltaTime / turnRadiusSettings.timeToZeroSlippageVelocity), 0f), turnRadiusSettings.slippageVelocityExponent);
				
				localVelocity.x = normalizedSlippageSpeed * slippageSpeed * Mathf.Sign(localVelocity.x);
			}
			else
			{
				localVelocity.x = 0f;
			}
			
			Vector2 finalPosition;
			
			if (!moveInput.IsNearlyZero())
			{
				// get the direction we want to move in
				Vector2 direction = moveInput.normalized;
				
				// find our normalized forward velocity
				float normalizedForwardVelocity = Mathf.Pow(localVelocity.y / stats.maxVelocity, (1f / accelerationSettings.accelerationExponent));
				// Unlike treads, turning does not reduce acceleration here.
				normalizedForwardVelocity = Mathf.Pow(Mathf.Min(normalizedForwardVelocity + (deltaTime / (accelerationSettings.timeToMaxVelocity)), 1f), accelerationSettings.accelerationExponent);
				localVelocity.y = normalizedForwardVelocity * stats.maxVelocity;
				
				velocity = transform.TransformDirection(localVelocity);
				
				// how far away from our target angle we are
				float directionAngle = Vector2.Angle(direction, transform.up);
				
				// get the angle we want to turn based on our direction
				float turnAngle = turnRadiusSettings.turnAngleMappingCurve.Evaluate(directionAngle);
				
				if (!Mathf.Approximately(turnAngle, 0f))
				{
					// figure out the total distance we'd like to travel
					float distance = localVelocity.y * deltaTime;
					
					// calculate what our turning distance would be if we were at max turn (ie. speed doesn't affect turning)
					float turningDistance = (frontWheelPosition - backWheelPosition) / Mathf.Tan(turnAngle * Mathf.Deg2Rad);
					// and the amount that we can actually rotate thanks to max speed
					float rotationAmount = Mathf.Min(360f * (distance / (2f * turningDistance * Mathf.PI)), directionAngle);
					
					// we sometimes want to turn to the right instead of to the left
					float turnDirection = (Vector2.Dot(direction, transform.right) > 0f ? -1 : 1);
					
					// Solve the differential equation of motion for something moving along a circle
					// you can refine this code by breaking up the motion into varying speeds of turning and random acceleration
					// in other words, this code finds the arc created by the treads if they are moving at an arbitrary strait velocity and turning at an arbitrary angle
					// we then rotate along that turning circle by the amount that we've, well, determined that we should rotate by
					
					if (!Mathf.Approximately(rotationAmount, 0f))
					{
						// find the turn center
						Vector3 turnCenter = new Vector3(turningDistance * -turnDirection, backWheelPosition, 0f);
						
						// calculate our local to world matrix
						Matrix4x4 localToWorldMatrix = Matrix4x4.TRS(this.transform.position, this.transform.rotation, Vector3.one);
						
						// find the world space position of the center of rotation
						Vector3 turnCenterWorld = localToWorldMatrix.MultiplyPoint(turnCenter);
						
						// calcualte the rotation amount
						Quaternion rotation = Quaternion.AngleAxis(rotationAmount * turnDirection, Vector3.forward);
						
						// add the rotation to our world rotation
						transform.rotation *= rotation;
						
						// Rotating the tank about the turn center and taking the offset from the
						// old position gives the arc displacement.
						finalPosition = (Vector2)(Matrix4x4.TRS(turnCenterWorld, transform.rotation, Vector3.one).MultiplyPoint(-turnCenter) - transform.position);
						
						// Sideways slip is added on top of the arc.
						finalPosition += (Vector2)transform.right * (localVelocity.x * deltaTime);
					}
					else
					{
						finalPosition = this.velocity * deltaTime;
					}
				}
				else
				{
					finalPosition = this.velocity * deltaTime;
				}
			}
			else
			{
				// Coasting moves with the pre-deceleration velocity; the slowed velocity only
				// applies next tick.
				finalPosition = velocity * deltaTime;
				
				// find our normalized forward velocity
				float normalizedForwardVelocity = Mathf.Pow(localVelocity.y / stats.maxVelocity, (1f / accelerationSettings.decelerationExponent));
				// fist reverse the exponent on the normalized current velocity and subtract the amount of time that has passed
				// NOTE: we subtract normalized amounts because we don't want to apply the concepts of the perceived slope of the curve
				//       this allows a tread to have steep acceleration but still slip a little at speed, or to accelerate while not sliping, or other interesting effects
				normalizedForwardVelocity = Mathf.Pow(Mathf.Max(normalizedForwardVelocity - (deltaTime / accelerationSettings.timeToZeroVelocity), 0f), accelerationSettings.decelerationExponent);
				localVelocity.y = normalizedForwardVelocity * stats.maxVelocity;
				
				velocity = transform.TransformDirection(localVelocity);
			}
			
			return finalPosition;
		}

		/// <summary>
		/// Shows the front and back wheel positions in the editor.
		/// </summary>
		protected void OnDrawGizmos()
		{
			Gizmos.matrix = GetComponent<Transform>().localToWorldMatrix;
			
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(new Vector3(0f, frontWheelPosition, 0f), 0.1f);
			Gizmos.color = Color.green;
			Gizmos.DrawSphere(new Vector3(0f, backWheelPosition, 0f), 0.1f);
		}
	}
}
