/*
 * Ends a projectile when it takes damage. It accepts only the damaged message and returns true
 * whoever dealt the damage and however much it was.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Destroy On Damaged")]
	public class DestroyOnDamaged : ProjectileNode
	{
		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnDamaged;
		}

		public override bool OnDamaged(TankPlayer.TankPlayerReference player, int amount)
		{
			return true;
		}
	}
}
