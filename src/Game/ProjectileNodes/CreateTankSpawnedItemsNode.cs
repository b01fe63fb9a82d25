/*
 * Base class for projectile nodes that spawn items. It implements every projectile event as a
 * no-op returning false, reports no step updates and no collision flags, and hands itself to the
 * base as the listener. Subclasses override only the events they opt into.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	public class CreateTankSpawnedItemsNode : Game.CreateTankSpawnedItemsNode<Projectile, IProjectileEventListener>, IProjectileEventListener
	{
		// Properties
		public StepUpdatesType stepUpdatesType { get { return StepUpdatesType.Off; } }
		public virtual DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return DamageReceiverCollisionFlags.None; } }

		// Overrides
		public virtual bool OnUpdated(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation) { return false; }
		public virtual bool OnHitWall(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation){ return false; }
		public virtual bool OnHitDamageReceiverCollision(DamageReceiverCollision collision, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation){	return false; }
		public virtual bool OnHitTank(Game.TankComponents.Tank tank, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation) { return false; }
		public virtual bool OnDamaged(TankPlayer.TankPlayerReference player, int amount) { return false; }
		public virtual bool OnHitDoor(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation){ return false; }
		
		protected override IProjectileEventListener GetEventListener() { return this; }
	}
}
