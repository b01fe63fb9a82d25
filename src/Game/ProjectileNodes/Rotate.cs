/*
 * Adapts the shared rotate node to projectiles. Each update adds the base class's rotation step to
 * the projectile's rotation and, when enabled, turns the velocity by the same angle. All other
 * events are no-ops returning false.
 */
using UnityEngine;
using Utilities.Extensions;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Rotate")]
	public class Rotate : Game.Rotate<Projectile, IProjectileEventListener>, IProjectileEventListener
	{
		[Header("Attributes")]
		public bool rotateVelocity;
		public bool curveball;

		// Properties
		public StepUpdatesType stepUpdatesType
		{
			get
			{
				// Turning the velocity asks for step updates On; otherwise the mode is
				// Acceleration.
				if (rotateVelocity)
					return StepUpdatesType.On;

				return StepUpdatesType.Acceleration;
			}
		}
		
		public DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return DamageReceiverCollisionFlags.None; } }

		// Overrides
		public virtual bool OnUpdated(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation)
		{
			float deltaRotation = GetDeltaRotation(time);
			// Curveball scales the step by the initial velocity's component along the
			// perpendicular of the initial direction. A step of 10 with a component of 0.5 gives
			// 5, and a shot fired straight along its direction gives 0.
			if (curveball) deltaRotation *= Vector2.Dot(_tankSpawnedItem.initialDirection.Perpendicular(), _tankSpawnedItem.initialVelocity);
			rotation += deltaRotation;
            
			if (rotateVelocity)
				velocity = Quaternion.AngleAxis(deltaRotation, Vector3.forward) * velocity;
			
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
