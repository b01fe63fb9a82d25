/*
 * Triggers an explosion when the projectile hits a wall, a door or a damage receiver, and each can
 * be enabled separately. All three handlers call CreateExplosion and return false.
 */
using Game.TankComponents;
using UnityEngine;
using Utilities.Extensions;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Create Explosion On Contact")]
	public class CreateExplosionOnContact : CreateExplosionNode
	{
		//SERIALIZED
		[EnumMask]
		public DamageReceiverCollisionFlags collisionFlags = ~(DamageReceiverCollisionFlags.ProjectileEnemy | DamageReceiverCollisionFlags.ProjectileTeammate);
		public bool createExplosionOnHitDoor = true;

		public bool createExplosionOnHitWall;

		//PROPERTIES
		public override DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return collisionFlags; } }

		//ProjectileNode
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			if (type == TankSpawnedItemEventListenerType.OnHitWall)
				return createExplosionOnHitWall;

			if (type == TankSpawnedItemEventListenerType.OnHitDoor)
				return createExplosionOnHitDoor;

			// Receiver hits are requested only while at least one flag is set.
			if (type == TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision && (int)collisionFlags != 0)
				return true;

			return false;
		}

		public override bool OnHitWall(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			CreateExplosion();
			return false;
		}

		public override bool OnHitDoor(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			CreateExplosion();
			return false;
		}

		public override bool OnHitDamageReceiverCollision(DamageReceiverCollision collision, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			CreateExplosion();
			return false;
		}
	}
}
