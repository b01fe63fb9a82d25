/*
 * Adapts the shared rotate-range node to projectiles. On creation the authoritative copy applies a
 * one-off starting rotation from the base. Each update then adds the base's per-step rotation and
 * can optionally turn the velocity too.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Rotate Range")]
	public class RotateRange : Game.RotateRange<Projectile, IProjectileEventListener>, IProjectileEventListener
	{
		[Header("Attributes")] 
		public bool rotateVelocity;

		// Properties
		public StepUpdatesType stepUpdatesType { get { return rotateVelocity ? StepUpdatesType.On : StepUpdatesType.Acceleration; } }
		public DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return DamageReceiverCollisionFlags.None; } }
		
		// Overrides
		public override void OnCreated()
		{
			base.OnCreated();

			// Only the authoritative copy applies the starting rotation; other copies return after
			// the base setup.
			if (!_tankSpawnedItem.localAuthority)
				return;
			
			float newRotation = GetInitialRotation();
			// The rotation is about z, so the heading turns within the plane. The velocity is
			// rotated by the same quaternion so that heading and motion stay aligned.
			_tankSpawnedItem.transform.Rotate(Vector3.forward, newRotation);
			if (rotateVelocity) _tankSpawnedItem.velocity = Quaternion.AngleAxis(newRotation, Vector3.forward) * _tankSpawnedItem.velocity;
		}
		
		public virtual bool OnUpdated(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation)
		{
			float deltaRotation = GetDeltaRotation(time);
			rotation += deltaRotation;
			// This is the same z-axis turn as in OnCreated, applied on each step.
			if (rotateVelocity) velocity = Quaternion.AngleAxis(deltaRotation, Vector3.forward) * velocity;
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
