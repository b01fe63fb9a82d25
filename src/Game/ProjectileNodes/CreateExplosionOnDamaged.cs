/*
 * Triggers an explosion whenever the projectile reports damage, whoever dealt it and whatever the
 * amount; it listens only to OnDamaged.
 */
using Game.TankComponents;
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Create Explosion On Damaged")]
	public class CreateExplosionOnDamaged : CreateExplosionNode
	{
		//ProjectileNode
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type) { return type == TankSpawnedItemEventListenerType.OnDamaged; }

		public override bool OnDamaged(TankPlayer.TankPlayerReference player, int amount)
		{
			CreateExplosion();
			return false;
		}
	}
}
