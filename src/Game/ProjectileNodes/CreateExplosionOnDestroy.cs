/*
 * Creates an explosion from a projectile at the moment it is destroyed, the only message type this
 * node opts into.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Create Explosion On Destroy")]
	public class CreateExplosionOnDestroy : CreateExplosionNode
	{
		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnDestroyed;
		}

		public override void OnDestroyed()
		{
			CreateExplosion();
		}
	}
}
