/*
 * Adapts the generic explosion node to projectiles by implementing IProjectileEventListener with
 * handlers that do nothing and return false. Subclasses override only the events they need.
 * GetEventListener hands the node itself to the base class. Step updates are off and the default
 * collision mask is zero.
 */
using Game.TankComponents;
using UnityEngine;

namespace Game.ProjectileNodes
{
	public class CreateExplosionNode : CreateExplosionNode<Projectile, IProjectileEventListener>, IProjectileEventListener
	{
		//PROPERTIES
		public StepUpdatesType stepUpdatesType					{ get { return StepUpdatesType.Off; } }
		/// <summary>
		/// Zero means no receiver collisions unless a subclass overrides this property.
		/// </summary>
		public virtual DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return (DamageReceiverCollisionFlags)0; } }

		//IProjectileEventListener
		public virtual bool OnUpdated	(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation) { return false; }

		public virtual bool OnHitWall					(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation) { return false; }
		public virtual bool OnHitDamageReceiverCollision(DamageReceiverCollision collision, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation) { return false; }
		public virtual bool OnHitTank					(Tank tank, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation) { return false; }
		public virtual bool OnDamaged					(TankPlayer.TankPlayerReference player, int amount) { return false; }
		public virtual bool OnHitDoor					(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation) { return false; }

		protected override IProjectileEventListener GetEventListener() { return this; }
	}
}
