/*
 * Mine node that damages whatever damage receiver the mine collides with. The amount comes from a
 * curve and is rounded down to a whole number.
 */
using UnityEngine;


namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Damage Tank")]
	public class DamageTank : MineNode
	{
		public TankSpawnedItemCurve damageAmount;
		
		
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision;
		}
		
		
		public override bool OnHitDamageReceiverCollision(DamageReceiverCollision collision)
		{
			// Damage is applied when this machine has local authority or owns the item. A curve
			// value of 12.7 becomes 12 damage.
			if(_tankSpawnedItem.localAuthority || _tankSpawnedItem.localOwner)
				collision.Damage(_tankSpawnedItem.player, Mathf.FloorToInt(EvaluateTankSpawnedItemCurve(damageAmount)), true);
			return false;
		}
	}
}
