/*
 * Mine node that asks for the mine to be destroyed when it hits a damage receiver. It returns true
 * only on the instance with local authority.
 */
using UnityEngine;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Destroy On Contact")]
	public class DestroyOnContact : MineNode
	{
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision;
		}
		
		
		public override bool OnHitDamageReceiverCollision(DamageReceiverCollision collision)
		{
			return _tankSpawnedItem.localAuthority;
		}
	}
}
