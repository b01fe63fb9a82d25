/*
 * Heals a tank that the projectile hits. Its collision flags are fixed to teammates, and it
 * accepts only the hit-tank message.
 */
using Game.TankComponents;
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Heal Tank")]
	public class HealTank : ProjectileNode
	{
		[Header("Attributes")]
		public TankSpawnedItemCurve healAmount;
		
		// Properties
		public override DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return DamageReceiverCollisionFlags.TankTeammate; } }

		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnHitTank;
		}
		
		public override bool OnHitTank(TankComponents.Tank tank, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			// The curve is read at the item's current time and cast to int, which truncates: 7.9
			// heals 7.
			tank.GiveHealth(_tankSpawnedItem.player, (int)healAmount.Evaluate(_tankSpawnedItem.time, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber), false);
			return false;
		}
	}
}
