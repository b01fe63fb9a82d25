/*
 * Ends a projectile once its elapsed time crosses a threshold evaluated from a fire curve for its
 * hold time and shot number. The max properties expose the curve's extent, with the shot count
 * floored (3.7 becomes 3).
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Destroy After Time")]
	public class DestroyAfterTime : ProjectileNode
	{
		[Header("Attributes")] 
		public TankTurretFireCurve destroyTime;
		
		// Properties
		public override float maxTime { get { return TankTurretFireCurveMaxValue(destroyTime); } }
		public override float maxHoldTime { get { return TankTurretFireCurveMaxTime(destroyTime, TankTurretFireCurveType.HoldTime); } }
		public override int maxShots { get { return Mathf.FloorToInt(TankTurretFireCurveMaxTime(destroyTime, TankTurretFireCurveType.Shots)); } }

		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnUpdated;
		}
		
		public override bool OnUpdated(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation)
		{
			float destroyTimeValue = destroyTime.Evaluate(_tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
			if (_tankSpawnedItem.time < destroyTimeValue && time >= destroyTimeValue)
			{
				// Returning true is what every destroy node here does for its trigger; all other
				// handlers in these files return false.
				return true;
			}
			
			return false;
		}
	}
}
