/*
 * Holds a damage curve but accepts no message type, which leaves only the base class's no-op
 * behaviour.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Damage Static Resource")]
	public class DamageStaticResource : ProjectileNode
	{
		[Header("Attributes")] 
		public TankSpawnedItemCurve damageAmount;
		
		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return false;
		}
	}
}
