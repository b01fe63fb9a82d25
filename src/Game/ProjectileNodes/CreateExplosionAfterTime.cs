/*
 * Triggers an explosion when the projectile's time passes a moment read from a fire curve. The
 * curve is evaluated at the projectile's hold time and shot number. The limit properties report
 * that curve's maxima.
 */
using UnityEngine;
using Utilities.Extensions;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Create Explosion After Time")]
	public class CreateExplosionAfterTime : CreateExplosionNode
	{
		//SERIALIZED
		public TankTurretFireCurve explosionTime;

		//PROPERTIES
		public override float maxTime     { get { return TankTurretFireCurveMaxValue(explosionTime); } }
		public override float maxHoldTime { get { return TankTurretFireCurveMaxTime(explosionTime, TankTurretFireCurveType.HoldTime); } }
		public override int   maxShots    { get { return Mathf.FloorToInt(TankTurretFireCurveMaxTime(explosionTime, TankTurretFireCurveType.Shots)); } }

		//ProjectileNode
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type) { return type == TankSpawnedItemEventListenerType.OnUpdated; }

		public override bool OnUpdated(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation)
		{
			var currExplosionTime = explosionTime.Evaluate(_tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
			// The explosion fires only on the update that crosses the threshold, where the stored
			// time is still below it and the incoming time is at or above it. For example, with a
			// threshold of 2, a stored time of 1.9 and an incoming time of 2.05, it fires. Later
			// updates that start past 2 do not fire again.
			if (_tankSpawnedItem.time < currExplosionTime && time >= currExplosionTime)
				CreateExplosion();

			return false;
		}
	}
}
