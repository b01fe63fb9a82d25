/*
 * When the ability is used, deals damageAmount once to each tank in the ability's tank provider
 * list that is not a teammate of the ability's player. Nothing happens if the player reference is
 * null.
 */
using UnityEngine;
using UnityEngine.Networking;
using Utilities;
using Utilities.Networking;

namespace Game.TankComponents
{
    [AddComponentMenu("Ability Nodes/Damage")]
    public class TankAbilityNodeDamage : TankAbilityNode
    {
        /// <summary>
        /// Damage dealt to each enemy tank per use.
        /// </summary>
        public int damageAmount;
        
        public override void OnUsed()
        {
            // The base call runs first, so it still happens when the null-player check below
            // returns early.
            base.OnUsed();
            
            if (_ability.player.isNullReference)
                return;
                        
            for (int i = 0; i < _ability.tankProvider.tanks.Count; ++i)
            {
                Tank tank = _ability.tankProvider.tanks[i];
                if (tank.IsTeammate(_ability.player))
                    continue;
                
                tank.Damage(_ability.player, damageAmount, true);
            }
        }
    }
}
