using Game.TankComponents.Settings;

using Utilities.Extensions;

using UnityEngine;

namespace Game.TankComponents
{
	/// <summary>
	/// Tread model: turning costs forward acceleration, and rotation comes from distance the treads
	/// don't spend driving forward.
	/// </summary>
	[AddComponentMenu("Tank Movement/Treads")]
	public class TankMovementTreads : TankMovement
	{
		public Game.TankComponents.Settings.Treads treadSettings;
		
		public float treadWidth;
		
		
		public override Vector2 UpdateMovement(Vector2 moveInput, int deltaTimeMS)
		{
			// A zero tick returns no movement and leaves velocity as it was.
			if (deltaTimeMS == 0)
				return Vector2.zero;
			
			float deltaTime = deltaTimeMS * 0.001f;
			
			Vector2 localVelocity = transform.InverseTransformDirection(velocity);
			
			// A ratio of zero or less removes sideways slip in one step.
			float slippageSpeed = stats.maxVelocity * treadSettings.maximumSlippageVelocityRatio;
			if (slippageSpeed > 0f)
			{
				// calculate the normalized value of our current sideways slippage speed (ie. exponents applied)
				float normalizedSlippageSpeed = Mathf.Pow(Mathf.Abs(localVelocity.x / slippageSpeed), (1f / treadSettings.slippageVelocityExponent));
				
				// reverse the exponegt on the normalized current slippage speed and subtract the amount of time that has passed
				// NOTE: we subtract normalized amounts because we don't want to apply the concepts of the perceived slope of the curve
				//       this allows a tread to have steep acceleration but still slip a little at speed, or to accelerate while not sliping, or other interesting effects
				normalizedSlippageSpeed = Mathf.Pow(Mathf.Max(normalizedSlippageSpeed - (deltaTime / treadSettings.timeToZeroSlippageVelocity), 0f), treadSettings.slippageVelocityExponent);
				
				// Sign restores the slide direction that Abs removed.
				localVelocity.x = normalizedSlippageSpeed * slippageSpeed * Mathf.Sign(localVelocity.x);
			}
			else
			{
				localVelocity.x = 0f;
			}
			
			if (!moveInput.IsNearlyZero())
			{
				// get the direction we want to move in
				Vector2 direction = moveInput.normalized;
				
				// find out how much we're turning towards our move direction
				float directionAngle = Vector2.Angle(direction, transform.up);
				// The curve maps the angle to the share of acceleration kept while turning, so
				// tight turns accelerate slower.
				float turnMultiplier = treadSettings.turningVelocityRatioCurve.Evaluate(directionAngle);
				
				//set our forward velocity and account for current slippage
				// find our normalized forward velocity
				float normalizedForwardVelocity = Mathf.Pow(localVelocity.y / stats.maxVelocity, (1f / accelerationSettings.accelerationExponent));
				// Normalized speed is capped at 1 so velocity never exceeds maxVelocity.
				normalizedForwardVelocity = Mathf.Pow(Mathf.Min(normalizedForwardVelocity + ((deltaTime / accelerationSettings.timeToMaxVelocity) * turnMultiplier), 1f), accelerationSettings.accelerationExponent);
				localVelocity.y = normalizedForwardVelocity * stats.maxVelocity;
				
				velocity = transform.TransformDirection(localVelocity);
				
				float totalDistance = deltaTime * stats.maxVelocity;
				
				float slippageDistance = totalDistance * turnMultiplier;
				float treadCircumference = treadWidth * Mathf.PI;
				// Distance not used driving forward becomes rotation, e.g. travel 1, multiplier
				// 0.5, circumference 3.14 gives about 57 degrees; sign turns toward the input.
				float turnAmount = ((totalDistance - slippageDistance) / treadCircumference) * 360f * (Vector2.Dot(direction, transform.right) > 0f ? -1 : 1);
				
				transform.Rotate(Vector3.forward, turnAmount);
			}
			else
			{
				// find our normalized forward velocity
				float normalizedForwardVelocity = Mathf.Pow(localVelocity.y / stats.maxVelocity, (1f / accelerationSettings.decelerationExponent));
				// fist reverse the exponent on the normalized current velocity and subtract the amount of time that has passed
				// NOTE: we subtract normalized amounts because we don't want to apply the concepts of the perceived slope of the curve
				//       this allows a tread to have steep acceleration but still slip a little at speed, or to accelerate while not sliping, or other interesting effects
				normalizedForwardVelocity = Mathf.Pow(Mathf.Max(normalizedForwardVelocity - (deltaTime / accelerationSettings.timeToZeroVelocity), 0f), accelerationSettings.decelerationExponent);
				localVelocity.y = normalizedForwardVelocity * stats.maxVelocity;
				
				velocity = transform.TransformDirection(localVelocity);
			}
			
			// Displacement is this tick's velocity times the elapsed seconds.
			return velocity * deltaTime;
		}

		/// <summary>
		/// Shows the left and right tread positions in the editor.
		/// </summary>
		protected void OnDrawGizmos()
		{
			Gizmos.matrix = GetComponent<Transform>().localToWorldMatrix;
			
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(new Vector3(-treadWidth * 0.5f, 0f, 0f), 0.1f);
			Gizmos.color = Color.green;
			Gizmos.DrawSphere(new Vector3(treadWidth * 0.5f, 0f, 0f), 0.1f);
		}
	}
}
