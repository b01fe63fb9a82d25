/*
 * Damages the damage receivers that a projectile hits, filtered by the inspector collision flags.
 * Nothing is received when all the flags are cleared.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Damage")]
	public class Damage : ProjectileNode
	{
		[EnumMask]
		public DamageReceiverCollisionFlags collisionFlags = (DamageReceiverCollisionFlags)(-97);
		
		[Header("Attributes")] 
		public TankSpawnedItemCurve damageAmount;

		// Properties
		public override DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return collisionFlags; } }
		
		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision && collisionFlags != DamageReceiverCollisionFlags.None;
		}

		public override bool OnHitDamageReceiverCollision(DamageReceiverCollision collision, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			// Only the authoritative or owning copy applies damage. The amount is floor(curve ×
			// multiplier) plus a flat bonus: curve 10, multiplier 1.25 and bonus 3 give
			// floor(12.5) + 3 = 15.
			if (_tankSpawnedItem.localAuthority || _tankSpawnedItem.localOwner)
				collision.Damage(_tankSpawnedItem.player, Mathf.FloorToInt(EvaluateTankSpawnedItemCurve(damageAmount) * _tankSpawnedItem.damageMultiplier) + _tankSpawnedItem.additionalDamage, _tankSpawnedItem.predictDamage);

			return false;
		}
	}
}
