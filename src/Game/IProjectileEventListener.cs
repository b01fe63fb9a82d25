/*
 * Hooks a projectile node receives while flying and at each contact; the ref arguments let a hook
 * steer, turn or move the projectile in place.
 */
using UnityEngine;

namespace Game
{
	/// <summary>
	/// A projectile node. Each hook returns true when the projectile should be destroyed.
	/// </summary>
	public interface IProjectileEventListener : ITankSpawnedItemEventListener
	{
		StepUpdatesType stepUpdatesType { get; }
		DamageReceiverCollisionFlags damageReceiverCollisionFlags { get; }

		bool OnUpdated(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation);
		bool OnHitWall(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation);
		bool OnHitDoor(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation);
		bool OnHitDamageReceiverCollision(DamageReceiverCollision collision, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation);
		bool OnHitTank(TankComponents.Tank tank, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation);
		/// <summary>
		/// Lets the projectile itself take damage from a player.
		/// </summary>
		bool OnDamaged(TankPlayer.TankPlayerReference player, int amount);
	}
}
