/*
 * Base class for projectile nodes. Every projectile event is a virtual no-op returning false, step
 * updates are off and no collision flags are set, and the node hands itself to the base as the
 * listener. Subclasses override the events they opt into through ReceivesMessageType, and raise
 * flags to receive receiver contacts.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	public class ProjectileNode : TankSpawnedItemNode<Projectile, IProjectileEventListener>, IProjectileEventListener
	{
		// Properties
		public virtual StepUpdatesType stepUpdatesType { get { return StepUpdatesType.Off; } }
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
