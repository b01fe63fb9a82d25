/*
 * Mine node that reports, once, that the mine should be destroyed when its elapsed time crosses a
 * time read from a fire curve. The curve is evaluated with the mine's hold time and shot number,
 * and only the instance with local authority reports it.
 */
using UnityEngine;

using Game.TankComponents;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Destroy After Time")]
	public class DestroyAfterTime : MineNode
	{
		public TankTurretFireCurve destroyTime;
		
		
		/// <summary>
		/// These bounds are taken from the destroy curve, so the mine's timing limits include the
		/// moment it is destroyed.
		/// </summary>
		public override float maxTime																	{ get { return TankTurretFireCurveMaxValue(destroyTime); } }
		public override float maxHoldTime																{ get { return TankTurretFireCurveMaxTime(destroyTime, TankTurretFireCurveType.HoldTime); } }
		public override int maxShots																	{ get { return Mathf.FloorToInt(TankTurretFireCurveMaxTime(destroyTime, TankTurretFireCurveType.Shots)); } }
		
		
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnUpdated;
		}
		
		
		public override bool OnUpdated(float time, ref float rotation)
		{
			if(!_tankSpawnedItem.localAuthority) return false;
			
			float destroyTime = this.destroyTime.Evaluate(_tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
			// With a threshold of 3, a step from 2.9 to 3.05 returns true. Later steps start at or
			// above 3, so they return false.
			if(_tankSpawnedItem.time < destroyTime && time >= destroyTime)
			{
				return true;
			}
			
			return false;
		}
	}
}
