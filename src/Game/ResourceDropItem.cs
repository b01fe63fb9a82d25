/*
 * Resource pickup that animates like the health pickup while it lies on the ground and gives its
 * stored amount to the collecting tank.
 */
using UnityEngine;
using Game.TankComponents;

namespace Game
{
	public class ResourceDropItem : ItemDropItem<ResourceDropItem>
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
		
		protected int _resources;

		public override void UpdateActive(float time)
		{
			base.UpdateActive(time);

			// The squared remaining share of the drop animation scales spin speed from 6 times
			// down to 1 times; at a ratio of 0.75, p = 0.0625 and the factor is 1.3125.
			float lastReceivedAnimationTimePercentage = 1.0f - Mathf.Min(_lastReceivedAnimationTime / _animationTime, 1.0f);
			lastReceivedAnimationTimePercentage *= lastReceivedAnimationTimePercentage;

			float rotateScaleFactor = Mathf.Lerp(1.0f, 6.0f, lastReceivedAnimationTimePercentage);

			float rotateAngle = rotateTransformRotateSpeed * rotateScaleFactor * Time.deltaTime;
			rotateTransform.rotation *= Quaternion.AngleAxis(rotateAngle, Vector3.forward);

			// The local z bob, driven by the repeating fractional phase of time × bounceSpeed,
			// runs only once the drop animation has finished; until then the bounce transform
			// stays at its origin.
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

			// Pulses the highlight between scale 1 and highlightScale on its own repeating phase.
			float highlightTime = time * highlightScaleSpeed;
			highlightTime = InterpolationUtilities.EaseInOutLoop(highlightTime - Mathf.Floor(highlightTime));

			float highlightScale = Mathf.Lerp(1.0f, this.highlightScale, highlightTime);

			highlightTransform.localScale = new Vector3(highlightScale, highlightScale, highlightScale);
		}

		public void SetResources(int resources)
		{
			_resources = resources;
		}

		protected override void OnCollected(PlayerTank.PlayerTankReference tank)
		{
			base.OnCollected(tank);

			// The amount comes from ResourceDrop through SetResources and is given after the base
			// has played the sound and pooled the item.
			tank.GiveResources(_resources);
		}
	}
}
