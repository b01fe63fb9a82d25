/*
 * Triggers a mine explosion once the mine's elapsed time crosses a threshold read from a fire
 * curve, evaluated for the hold time and shot number it was fired with. The max properties report
 * the curve's extent to the base class.
 */
using UnityEngine;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Create Explosion After Time")]
	public class CreateExplosionAfterTime : CreateExplosionNode
	{
		[Header("Attributes")] 
		public TankTurretFireCurve explosionTime;
		
		// Properties
		public override float maxTime { get { return TankTurretFireCurveMaxValue(explosionTime); } }
		public override float maxHoldTime { get { return TankTurretFireCurveMaxTime(explosionTime, TankTurretFireCurveType.HoldTime); } }
		public override int maxShots { get { return Mathf.FloorToInt(TankTurretFireCurveMaxTime(explosionTime, TankTurretFireCurveType.Shots)); } }
		
		protected override bool _shouldPredictObject { get { return false; } }

		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnUpdated;
		}
		
		public override bool OnUpdated(float time, ref float rotation)
		{
			// Only the copy with local authority can explode; other copies return at once.
			if (!_tankSpawnedItem.localAuthority)
				return false;
			
			float explosionTimeValue = explosionTime.Evaluate(_tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
			// True only on the update whose step crosses the threshold: stored time 1.9, incoming
			// 2.05 and threshold 2 passes, but once stored time is 2 or more it fails.
			if (_tankSpawnedItem.time < explosionTimeValue && time >= explosionTimeValue)
			{
				CreateExplosion();
			}

			return false;
		}
	}
}
