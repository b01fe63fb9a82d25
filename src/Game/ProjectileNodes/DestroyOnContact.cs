/*
 * Ends a projectile on contact with walls, doors or damage receivers, and each kind is enabled
 * separately. The handlers only return true, so ReceivesMessageType and the collision flags alone
 * decide which contacts end it.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Destroy On Contact")]
	public class DestroyOnContact : ProjectileNode
	{
		[EnumMask]
		public DamageReceiverCollisionFlags collisionFlags = (DamageReceiverCollisionFlags)(-97);
		
		[Header("Attributes")]
		public bool destroyOnHitWall;
		public bool destroyOnHitDoor = true;

		// Properties
		public override DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return collisionFlags; } }
		
		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			if (type == TankSpawnedItemEventListenerType.OnHitWall) return destroyOnHitWall;
			if (type == TankSpawnedItemEventListenerType.OnHitDoor) return destroyOnHitDoor;
			// Clearing all the collision flags turns off receiver contacts.
			if (type == TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision) return collisionFlags != DamageReceiverCollisionFlags.None;
			return false;
		}
		
		public override bool OnHitWall(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			// The point, the normal and the ref values are left unchanged.
			return true;
		}
		
		public override bool OnHitDoor(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			return true;
		}

		public override bool OnHitDamageReceiverCollision(DamageReceiverCollision collision, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			return true;
		}
	}
}
