/*
 * Ability node that spawns a networked explosion at each tank in the provider that matches its
 * team mask, on use. It runs only on the server and only when the ability has a player. Each
 * explosion is created for the player's owner and detonated with this node's radius and its damage
 * and heal settings.
 */
using UnityEngine;

using Utilities.Networking;

namespace Game.TankComponents
{
	[AddComponentMenu("Ability Nodes/Create Explosion")]
	public class TankAbilityNodeCreateExplosion : TankAbilityNode
	{
		public Explosion explosionPrefab;
		public ExplosionDamageSettings[] damageSettings;
		public ExplosionHealSettings[] healSettings;
		public float radius;
		
		[EnumMask]
		public TankTeamFlags teamFlags;
		
		/// <summary>
		/// Order -1 places this node before nodes with the default order.
		/// </summary>
		protected override int _order																							{ get { return -1; } }
		
		
		public override void OnUsed()
		{
			base.OnUsed();
			// Only the server creates explosions, so each one is spawned once and reaches clients
			// through the network.
			if(!NetworkTransportManager.instance.isServer) return;
			if(_ability.player == null) return;
			
			for(int i = 0; i < _ability.tankProvider.tanks.Count; ++i) 
			{
				SpawnItemOnTank(_ability.tankProvider.tanks[i]);
			}
		}
		
		
		protected void SpawnItemOnTank(Tank tank)
		{
			if(!CheckValidTank(tank)) return;
			
			Explosion explosion = NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer(explosionPrefab, _ability.player.owner, tank.transform.position) as Explosion;
			explosion.Explode(_ability.player, radius, damageSettings, healSettings, false);
		}
		
		
		protected bool CheckValidTank(Tank tank)
		{
			TankTeamFlags specificFlags;
			
			// Tanks are sorted in this order: owner first, then teammate, then enemy. The user's
			// own tank counts only as TankOwner.
			if(tank.IsOwner(_ability.player)) specificFlags = TankTeamFlags.TankOwner;
			else if(tank.IsTeammate(_ability.player)) specificFlags = TankTeamFlags.TankTeammate;
			else specificFlags = TankTeamFlags.TankEnemy;
			
			// A tank passes when its category bit is set in teamFlags. For example, a mask of
			// TankOwner and TankEnemy passes the user's tank and enemies but not teammates.
			return (teamFlags & specificFlags) != 0;
		}
	}
}
