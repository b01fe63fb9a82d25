/*
 * Mine node that spawns tank-spawned items once, at a time read from a fire curve. The curve is
 * evaluated with the mine's hold time and shot number. Only the instance with local authority
 * spawns the items.
 */
using UnityEngine;

using Game.TankComponents;
using Utilities.Networking;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Create Tank Spawned Items After Time")]
	public class CreateTankSpawnedItemsAfterTime : CreateTankSpawnedItemsNode
	{
		public TankTurretFireCurve creationTime;
		
		
		/// <summary>
		/// These bounds come from the curve, so the mine's timing limits cover the moment of
		/// creation.
		/// </summary>
		public override float maxTime																	{ get { return TankTurretFireCurveMaxValue(creationTime); } }
		public override float maxHoldTime																{ get { return TankTurretFireCurveMaxTime(creationTime, TankTurretFireCurveType.HoldTime); } }
		public override int maxShots																	{ get { return Mathf.FloorToInt(TankTurretFireCurveMaxTime(creationTime, TankTurretFireCurveType.Shots)); } }
		
		protected override bool _shouldPredictObject													{ get { return false; } }
		
		
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnUpdated;
		}
		
		
		public override bool OnUpdated(float time, ref float rotation)
		{
			// Without local authority the node does nothing, so each item is created on one
			// machine only.
			if(!_tankSpawnedItem.localAuthority) return false;
			
			float creationTime = this.creationTime.Evaluate(_tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
			// The spawn fires when the old time is below the threshold and the new time reaches
			// it. With a threshold of 2, a step from 1.95 to 2.01 spawns the items. The next step
			// starts at 2.01, which is not below 2, so it does not spawn again.
			if(_tankSpawnedItem.time < creationTime && time >= creationTime)
			{
				CreateItems(_tankSpawnedItem.transform.position, _tankSpawnedItem.direction, Vector2.zero);
			}
			
			return false;
		}
	}
}
