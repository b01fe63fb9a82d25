/*
 * Spawns new items from a projectile once its elapsed time crosses a threshold evaluated from a
 * fire curve for the shot's hold time and shot number. The new items start at the projectile's
 * current position, direction and velocity.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Create Tank Spawned Items After Time")]
	public class CreateTankSpawnedItemsAfterTime : CreateTankSpawnedItemsNode
	{
		[Header("Attributes")]
		public TankTurretFireCurve creationTime;
		
		// Properties
		public override float maxTime { get { return TankTurretFireCurveMaxValue(creationTime); } }
		public override float maxHoldTime { get { return TankTurretFireCurveMaxTime(creationTime, TankTurretFireCurveType.HoldTime); } }
		public override int maxShots { get { return Mathf.FloorToInt(TankTurretFireCurveMaxTime(creationTime, TankTurretFireCurveType.Shots)); } }

		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnUpdated;
		}
		
		public override bool OnUpdated(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation)
		{
			float creationTimeValue = creationTime.Evaluate(_tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
			// True only on the update whose step crosses the threshold, so the items are made
			// once: stored 0.9, incoming 1.1 and threshold 1 passes, and later updates fail.
			if (_tankSpawnedItem.time < creationTimeValue && time >= creationTimeValue)
			{
				CreateItems(_tankSpawnedItem.transform.position, _tankSpawnedItem.direction, _tankSpawnedItem.velocity);
			}

			return false;
		}
	}
}
