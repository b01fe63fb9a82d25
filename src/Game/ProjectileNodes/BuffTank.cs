/*
 * On a tank hit, adds the configured buff to that tank, but only where the projectile has local
 * authority; elsewhere the hit is ignored. The tanks it reacts to are built from buffTeam and
 * buffEnemies, and with both false the mask is zero.
 */
using Game.TankComponents;
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Buff Tank")]
	public class BuffTank : ProjectileNode
	{
		//SERIALIZED
		public TankBuff buff;
		public bool buffTeam;
		public bool buffEnemies;

		//PROPERTIES
		public override DamageReceiverCollisionFlags damageReceiverCollisionFlags
		{
			get
			{
				// Starts from no flags and adds one flag per enabled side.
				DamageReceiverCollisionFlags result = 0;

				if (buffTeam)
					result |= DamageReceiverCollisionFlags.TankTeammate;

				if (buffEnemies)
					result |= DamageReceiverCollisionFlags.TankEnemy;

				return result;
			}
		}

		//ProjectileNode
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type) { return type == TankSpawnedItemEventListenerType.OnHitTank; }

		public override bool OnHitTank(Tank tank, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			if (!_tankSpawnedItem.localAuthority)
				return false;

			tank.AddBuff(buff);
			return false;
		}
	}
}
