/*
 * Mine node that spawns its tank-spawned items when the mine hits a damage receiver. The items use
 * the mine's position and direction, and only the instance with local authority creates them.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Create Tank Spawned Items On Contact")]
	public class CreateTankSpawnedItemsOnContact : CreateTankSpawnedItemsNode
	{
		protected override bool _shouldPredictObject						{ get { return false; } }
		
		
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision;
		}
		
		
		public override bool OnHitDamageReceiverCollision(DamageReceiverCollision collision)
		{
			// The authority check keeps each contact from producing a second set of items on other
			// machines.
			if(_tankSpawnedItem.localAuthority) CreateItems(_tankSpawnedItem.transform.position, _tankSpawnedItem.direction, Vector2.zero);
			return false;
		}
	}
}
