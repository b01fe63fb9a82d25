/*
 * Adapts the shared scale node to projectiles. Each update passes the new time to the base's
 * OnTimeChanged and leaves position, velocity and rotation unchanged. Step updates are off, no
 * collision flags are raised, and every other event is a no-op returning false.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Scale")]
	public class Scale : Game.Scale<Projectile, IProjectileEventListener>, IProjectileEventListener
	{
		// Properties
		public StepUpdatesType stepUpdatesType { get { return StepUpdatesType.Off; } }
		public DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return DamageReceiverCollisionFlags.None; } }
		
		// Overrides
		public virtual bool OnUpdated(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation)
		{
			// Scaling is driven by the incoming time, not by the item's stored time.
			OnTimeChanged(time);
			return false;
		}
		
		public virtual bool OnHitWall(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation){ return false; }
		public virtual bool OnHitDamageReceiverCollision(DamageReceiverCollision collision, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation){	return false; }
		public virtual bool OnHitTank(Game.TankComponents.Tank tank, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation) { return false; }
		public virtual bool OnDamaged(TankPlayer.TankPlayerReference player, int amount) { return false; }
		public virtual bool OnHitDoor(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation){ return false; }
		
		protected override IProjectileEventListener GetEventListener() { return this; }
	}
}
