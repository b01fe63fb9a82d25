/*
 * Damages an enemy tank on hit and heals by a share of that damage. The heal goes either to the
 * shooter's tank or to each tank on the shooter's team.
 */
using Game.TankComponents;
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Vampire Tank")]
	public class VampireTank : ProjectileNode
	{
		[Header("Attributes")]
		public TankSpawnedItemCurve vampireAmount;
		public TankSpawnedItemCurve vampirePercentage;
		public bool healTeam;
		
		// Properties
		public override DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return DamageReceiverCollisionFlags.TankEnemy; } }

		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnHitTank;
		}

		public override bool OnHitTank(TankComponents.Tank tank, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			float vampireAmountValue = vampireAmount.Evaluate(_tankSpawnedItem.time, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
			tank.Damage(_tankSpawnedItem.player, (int)vampireAmountValue, true);
			// The heal is the unrounded damage times the percentage, truncated: damage 20.7 with
			// percentage 0.5 deals 20 and heals (int)10.35 = 10.
			int healAmount = (int)(vampireAmountValue * vampirePercentage.Evaluate(_tankSpawnedItem.time, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber));
			if (!healTeam)
			{
				TankPlayer.TankPlayerReference player = _tankSpawnedItem.player;
				player.tank.GiveHealth(_tankSpawnedItem.player, healAmount, true);
			}
			else
			{
				TankPlayer.TankPlayerReference player = _tankSpawnedItem.player;
				TankPlayerTeam.TankPlayerTeamPlayersList team = player.team.players;
				// Every entry in the team list receives the same heal amount.
				for (int i = 0; i < team.Count; i++)
				{
					team[i].tank.GiveHealth(_tankSpawnedItem.player, healAmount, true);
				}
			}
			return false;
		}
	}
}
