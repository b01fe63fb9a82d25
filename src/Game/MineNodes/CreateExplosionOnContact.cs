/*
 * Explodes a mine whenever it reports a hit on a damage receiver collision, the only message type
 * it accepts.
 */
using UnityEngine;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Create Explosion On Contact")]
	public class CreateExplosionOnContact : CreateExplosionNode
	{
		// Properties
		protected override bool _shouldPredictObject { get { return false; } }
		
		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision;
		}

		public override bool OnHitDamageReceiverCollision(DamageReceiverCollision collision)
		{
			// There is no local-authority check here, unlike the timed mine node.
			CreateExplosion();
			return false;
		}
	}
}
