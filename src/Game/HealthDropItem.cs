/*
 * Health pickup whose UpdateActive spins, bobs and pulses its child transforms while it lies on
 * the ground, and which hands its stored health to the collecting tank.
 */
using UnityEngine;
using Game.TankComponents;

namespace Game
{
	public class HealthDropItem : ItemDropItem<HealthDropItem>
	{
		[Header("Transform Settings")]
		public Transform rotateTransform;
		public Transform bounceTransform;
		public Transform highlightTransform;

		[Space]
		[Header("Rotate Settings")]
		public float rotateTransformRotateSpeed;
		
		[Space]
		[Header("Bounce Settings")]
		public float bounceHeight;
		public float bounceSpeed;

		[Space]
		[Header("Highlight Settings")]
		public float highlightScale;
		public float highlightScaleSpeed;

		protected int _health;

		public override void UpdateActive(float time)
		{
			base.UpdateActive(time);

			// The spin boost fades as the drop animation plays: p = (1 −
			// min(_lastReceivedAnimationTime / _animationTime, 1))², so the factor below is 6 at
			// the start, 2.25 halfway (p = 0.25) and 1 once finished.
			float lastReceivedAnimationTimePercentage = 1.0f - Mathf.Min(_lastReceivedAnimationTime / _animationTime, 1.0f);
			lastReceivedAnimationTimePercentage *= lastReceivedAnimationTimePercentage;

			float rotateScaleFactor = Mathf.Lerp(1.0f, 6.0f, lastReceivedAnimationTimePercentage);
						
			float rotateAngle = rotateTransformRotateSpeed * rotateScaleFactor * Time.deltaTime;
			rotateTransform.rotation *= Quaternion.AngleAxis(rotateAngle, Vector3.forward);

			// Bobbing starts only after the drop animation ends. The fractional part of time ×
			// bounceSpeed gives a repeating 0..1 phase that moves bounceTransform along local z,
			// up to bounceHeight.
			if (_lastReceivedAnimationTime >= _animationTime)
			{
				float bouncePercentage = time * bounceSpeed;
				bouncePercentage = InterpolationUtilities.EaseInOutLoop(bouncePercentage - Mathf.Floor(bouncePercentage));

				bounceTransform.localPosition = new Vector3(0.0f, 0.0f, bouncePercentage * bounceHeight);			
			}
			else
			{
				bounceTransform.localPosition = Vector3.zero;
			}

			// The highlight uses its own repeating phase, scaling between 1 and highlightScale.
			float highlightTime = time * highlightScaleSpeed;
			highlightTime = InterpolationUtilities.EaseInOutLoop(highlightTime - Mathf.Floor(highlightTime));

			float highlightScale = Mathf.Lerp(1.0f, this.highlightScale, highlightTime);

			highlightTransform.localScale = new Vector3(highlightScale, highlightScale, highlightScale);
		}

		public void SetHealth(int health)
		{
			_health = health;
		}

		protected override void OnCollected(PlayerTank.PlayerTankReference tank)
		{
			base.OnCollected(tank);

			// Runs after the base has played the pickup sound and returned the item, using the
			// amount HealthDrop set through SetHealth.
			tank.CollectHealthPickup(_health);
		}
	}
}
