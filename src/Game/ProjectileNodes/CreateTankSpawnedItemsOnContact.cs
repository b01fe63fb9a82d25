/*
 * Spawns items where a projectile touches a wall, door or damage receiver, and each kind of
 * contact can be switched on or off. Every accepted hit goes through OnHit. OnHit picks the spawn
 * direction and the inherited velocity from the contact, using either the surface normal or the
 * projectile's reflected heading.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Create Tank Spawned Items On Contact")]
	public class CreateTankSpawnedItemsOnContact : CreateTankSpawnedItemsNode
	{
		[EnumMask]
		public DamageReceiverCollisionFlags collisionFlags = (DamageReceiverCollisionFlags)(-97);
		
		[Header("Attributes")]
		public bool createProjectilesOnHitWall;
		public bool createProjectilesOnHitDoor = true;
		public CreateProjectileOnContactNormalType projectileNormalType;
		public CreateProjectileOnContactNormalType velocityInheritanceNormalType;
		
		// Properties
		public override DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return collisionFlags; } }
		
		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			if (type == TankSpawnedItemEventListenerType.OnHitWall) return createProjectilesOnHitWall;
			if (type == TankSpawnedItemEventListenerType.OnHitDoor) return createProjectilesOnHitDoor;
			// Clearing every collision flag turns off damage receiver messages entirely.
			if (type == TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision) return collisionFlags != DamageReceiverCollisionFlags.None;
			return false;
		}
		
		public override bool OnHitWall(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			OnHit(point, normal);
			return false;
		}
		
		public override bool OnHitDoor(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			OnHit(point, normal);
			return false;
		}

		public override bool OnHitDamageReceiverCollision(DamageReceiverCollision collision, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			OnHit(point, normal);
			return false;
		}
		
		protected virtual void OnHit(Vector2 point, Vector2 normal)
		{
			float velocityMagnitude = _tankSpawnedItem.velocity.magnitude;
			// Reverse reflects the normalised velocity off the surface, and any other setting uses
			// the normal as it is. Example: velocity (3,0) against normal (-1,0) reflects to
			// (-1,0).
			Vector2 projectileDirection = projectileNormalType == CreateProjectileOnContactNormalType.Reverse ? Vector2.Reflect(_tankSpawnedItem.velocity / velocityMagnitude, normal) : normal;
			Vector2 newProjectileVelocityDirection = velocityInheritanceNormalType == CreateProjectileOnContactNormalType.Reverse ? Vector2.Reflect(_tankSpawnedItem.velocity / velocityMagnitude, normal) : normal;
			// The inherited velocity keeps the incoming speed and only its direction changes, so
			// the example above gives 3 × (-1,0) = (-3,0).
			Vector2 newProjectileVelocity = velocityMagnitude * newProjectileVelocityDirection;
			CreateItems(point, projectileDirection, newProjectileVelocity);
		}

		protected override float GetProjectilePadding() { return 0.05f; }
	}
}
