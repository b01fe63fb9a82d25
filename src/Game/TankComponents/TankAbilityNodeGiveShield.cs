/*
 * When the ability is used, gives shieldAmount of overshield to each tank in the provider list
 * that is a teammate of the ability's player. It does nothing unless both the player and the
 * player's team references are set.
 */
using UnityEngine;
using UnityEngine.Networking;
using Utilities;
using Utilities.Networking;

namespace Game.TankComponents
{
    [AddComponentMenu("Ability Nodes/Give Shield")]
    public class TankAbilityNodeGiveShield : TankAbilityNode
    {
        public int shieldAmount;
        
        public override void OnUsed()
        {
            base.OnUsed();
            
            // Requires a team as well as a player, because only teammates are shielded.
            if (_ability.player.isNullReference || _ability.player.team.isNullReference)
                return;
            
            for (int i = 0; i < _ability.tankProvider.tanks.Count; ++i)
            {
                Tank tank = _ability.tankProvider.tanks[i];
                // Null entries and non-teammates are skipped.
                if (tank == null || !tank.IsTeammate(_ability.player))
                    continue;
                
                tank.GiveOvershield(_ability.player, shieldAmount);
            }
        }
    }
}
