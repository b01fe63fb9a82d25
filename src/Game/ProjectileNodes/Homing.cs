/*
 * Steers a projectile toward a tank inside a detection radius. Awake builds an inactive child
 * object that carries a HomingCollision, whose tank collection supplies the candidates. OnCreated
 * sizes and activates the child and OnDestroyed deactivates it. Each update keeps the current
 * target while it is valid, otherwise picks the candidate best aligned with the heading, then
 * turns toward it no faster than the turn rate.
 */
using System.Linq;
using Game.TankComponents;
using UnityEngine;
using Utilities.Extensions;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Homing")]
	public class Homing : ProjectileNode
	{
		public bool homeOnEnemies = true;

		[Header("Attributes")]
		public TankSpawnedItemCurve homingRadius;
		public TankSpawnedItemCurve homingConeAngle;
		public TankSpawnedItemCurve maxRotationSpeed;
		public bool homeOnTeammates;
		
		protected HomingCollision _homingCollision;
		protected Game.TankComponents.Tank _homingTarget;
		
		// Properties
		public override StepUpdatesType stepUpdatesType { get { return StepUpdatesType.On; } }

		// Unity Methods
		protected override void Awake()
		{
			base.Awake();

			// The child sits at the item's origin with identity rotation and unit scale, so its
			// radius is measured from the projectile. It stays inactive until OnCreated.
			GameObject collisionBody = new GameObject("_homingCollision");
			Transform collisionBodyTransform = collisionBody.transform;
			collisionBodyTransform.parent = _tankSpawnedItem.transform;
			collisionBodyTransform.localPosition = Vector3.zero;
			collisionBodyTransform.localRotation = Quaternion.identity;
			collisionBodyTransform.localScale = Vector3.one;
			_homingCollision = collisionBody.AddComponent<HomingCollision>();
			_homingCollision.gameObject.SetActive(false);
		}

		protected void OnDisable()
		{
			_homingTarget = null;
			// Drops the target and the candidates so the next activation starts empty.
			_homingCollision.tankCollection.Clear();
		}

		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnCreated || type == TankSpawnedItemEventListenerType.OnDestroyed || type == TankSpawnedItemEventListenerType.OnUpdated;
		}
		
		public override void OnCreated()
		{
			base.OnCreated();
		
			_homingCollision.SetRadius(homingRadius.Evaluate(_tankSpawnedItem.time, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber));
			_homingCollision.gameObject.layer = _tankSpawnedItem.localOwner ? 14 : 19;
			_homingCollision.gameObject.SetActive(true);
		}

		public override void OnDestroyed()
		{
			base.OnDestroyed();
			_homingCollision.gameObject.SetActive(false);
		}

		public override bool OnUpdated(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation)
		{
			// Update target
			if (_homingTarget != null)
			{
				// An abandoned or inactive target is released, and a new one is searched for in
				// the same update.
				if (_homingTarget.abandoned || !_homingTarget.gameObject.activeSelf)
				{
					_homingTarget = null;
				}
			}
            
			if (_homingTarget == null)
			{
				_homingCollision.tankCollection.PurgeEmptyTanks();
				float coneAngle = homingConeAngle.Evaluate(_tankSpawnedItem.time, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
				// coneAngle is compared with the dot product of the unit offset and the heading,
				// so it works as a cosine threshold. Raising it at each match keeps the best
				// aligned tank: with threshold 0.5 and dots 0.7 then 0.9, the search ends on the
				// second tank.
				for (int i = 0; i < _homingCollision.tankCollection.tanks.Count; i++)
				{
					Game.TankComponents.Tank tank = _homingCollision.tankCollection.tanks[i];
					bool tankIsTeammate = tank.IsTeammate(_tankSpawnedItem.player);
					// With both homing flags false, no tank is ever chosen.
					if (!homeOnEnemies && !tankIsTeammate) continue;
					if (!homeOnTeammates && tankIsTeammate) continue;
	            
					float angle = Vector2.Dot(((Vector3)(_tankSpawnedItem.localOwner ? tank.localPosition : tank.remotePosition) - position).normalized, _tankSpawnedItem.direction);
					if (angle > coneAngle)
					{
						_homingTarget = tank;
						coneAngle = angle;
					}
				}
			}

			if (_homingTarget == null) return false;

			// Determine new rotation
			Vector2 towardsTarget = ((Vector3)(_tankSpawnedItem.localOwner ? _homingTarget.localPosition : _homingTarget.remotePosition) - position).normalized;
			// The turn is the smaller of the rate times the elapsed step and the remaining angle:
			// 90°/s over 0.1 s allows 9°, but a 5° gap turns only 5°.
			float newRotation = Mathf.Min(maxRotationSpeed.Evaluate(_tankSpawnedItem.time, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber) * (time - _tankSpawnedItem.time), Vector2.Angle(_tankSpawnedItem.direction, towardsTarget));
			// The sign depends on which side of the heading's perpendicular the target lies.
			if (Vector2.Dot(towardsTarget, _tankSpawnedItem.direction.Perpendicular()) > 0f)
				newRotation = -newRotation;

			rotation += newRotation;
			// Velocity turns by the same angle about z, so the motion follows the new heading.
			velocity = Quaternion.AngleAxis(newRotation, Vector3.forward) * velocity;
			return false;
		}
	}
}
