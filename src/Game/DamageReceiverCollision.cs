/*
 * Turns kinds of damage receiver into a physics layer mask for hit queries, and gives each typed
 * collider subclass a receiver to pass damage to and to check ownership against. Subclasses say
 * what the collider is to a given attacker through GetCollisionFlags.
 */
using UnityEngine;

namespace Game
{
	/// <summary>
	/// A collider that passes hits on to a damage receiver. The physics layer of the collider
	/// tells what it is: tanks 8, 9, 25 and 26, projectiles 20 and 21, static resources 15,
	/// barriers 17 and explosives 18.
	/// </summary>
	public abstract class DamageReceiverCollision : MonoBehaviour
	{
		public const int tankMask = 1 << 8 | 1 << 9 | 1 << 25 | 1 << 26;
		public const int projectileMask = 1 << 20 | 1 << 21;

		public abstract DamageReceiverCollisionFlags GetCollisionFlags(TankPlayer.TankPlayerReference player);

		public abstract void Damage(TankPlayer.TankPlayerReference player, int amount, bool predicted);

		public abstract bool MonoBehaviourIsOwner(MonoBehaviour monoBehaviour);

		public virtual bool CanBeDamagedByPlayer(TankPlayer.TankPlayerReference player)
		{
			return true;
		}

		protected bool IsPlayerLocalOwner(TankPlayer.TankPlayerReference player)
		{
			return player.localOwner;
		}

		/// <summary>
		/// The physics layers holding receivers of the given kinds.
		/// </summary>
		public static int GetDamageReceiverCollisionMask(DamageReceiverCollisionFlags flags)
		{
			// Each kind adds its layers: TankEnemy | Projectile gives layers 8, 9, 25, 26, 20 and
			// 21.
			int mask = 0;

			// Any one tank bit selects all four tank layers, because layers cannot tell owner,
			// teammate and enemy apart.
			if ((flags & (DamageReceiverCollisionFlags.TankOwner | DamageReceiverCollisionFlags.TankTeammate | DamageReceiverCollisionFlags.TankEnemy)) != 0)
			{
				mask |= tankMask;
			}

			if ((flags & DamageReceiverCollisionFlags.Projectile) != 0)
			{
				mask |= projectileMask;
			}

			if ((flags & DamageReceiverCollisionFlags.StaticResource) != 0)
			{
				mask |= 1 << 15;
			}

			if ((flags & DamageReceiverCollisionFlags.DestructibleBarrier) != 0)
			{
				mask |= 1 << 17;
			}

			if ((flags & DamageReceiverCollisionFlags.DestructibleExplosive) != 0)
			{
				mask |= 1 << 18;
			}

			return mask;
		}

		public static DamageReceiverCollisionFlags GetDamageReceiverCollisionFlags(TankTeamFlags flags)
		{
			// A plain cast that keeps every bit as it is, with nothing remapped.
			return (DamageReceiverCollisionFlags)flags;
		}
	}

	public abstract class DamageReceiverCollision<T> : DamageReceiverCollision where T : MonoBehaviour, IDamageReceiver
	{
		public T damageReceiver;

		public override void Damage(TankPlayer.TankPlayerReference player, int amount, bool predicted)
		{
			damageReceiver.Damage(player, amount, predicted);
		}

		public override bool MonoBehaviourIsOwner(MonoBehaviour monoBehaviour)
		{
			// True only when the given behaviour is this collider's own receiver.
			return damageReceiver == monoBehaviour;
		}
	}
}
