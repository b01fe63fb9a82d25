/*
 * Ability node that spawns a networked tank-spawned item at each tank in the provider that matches
 * its team mask. This happens once, on use, on the server only and only when the ability has a
 * player. Each item starts at the tank's position and takes its direction from the tank's up
 * vector and its velocity from the tank.
 */
using UnityEngine;

using Utilities.Networking;

namespace Game.TankComponents
{
	[AddComponentMenu("Ability Nodes/Create Tank Spawned Item")]
	public class TankAbilityNodeCreateTankSpawnedItem : TankAbilityNode
	{
		public TankSpawnedItem tankSpawnedItemPrefab;
		
		[EnumMask]
		public TankTeamFlags teamFlags;
		
		protected override int _order																							{ get { return -1; } }
		
		
		public override void OnUsed()
		{
			base.OnUsed();
			// Only the server spawns items, so each one exists once and reaches clients through
			// the network.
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
			
			TankSpawnedItem tankSpawnedItem = NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer(tankSpawnedItemPrefab, _ability.player.owner, tank.transform.position) as TankSpawnedItem;
			// The tank's up vector and velocity are passed, so the item starts out aligned with
			// and moving like the tank it is spawned on.
			tankSpawnedItem.SetInitialValues(_ability.player, tank.transform.up, tank.velocity, 0f, 0, 0f, 1f, 0);
		}
		
		
		protected bool CheckValidTank(Tank tank)
		{
			TankTeamFlags specificFlags;
			
			// The category is chosen in this order: owner, then teammate, then enemy. A tank that
			// is the user's counts only as TankOwner.
			if(tank.IsOwner(_ability.player)) specificFlags = TankTeamFlags.TankOwner;
			else if(tank.IsTeammate(_ability.player)) specificFlags = TankTeamFlags.TankTeammate;
			else specificFlags = TankTeamFlags.TankEnemy;
			
			return (teamFlags & specificFlags) != 0;
		}
	}
}
