/*
 * Spreads totalDamage over the ability's use time and deals it in whole-number steps to
 * non-teammate tanks in the provider list. Each tick deals only the part of the running total that
 * has not been dealt yet. The tally is reset when the ability is used or stopped, so each use
 * starts from zero.
 */
using UnityEngine;
using UnityEngine.Networking;
using Utilities;
using Utilities.Networking;

namespace Game.TankComponents
{
    [AddComponentMenu("Ability Nodes/Damage Over Time")]
    public class TankAbilityNodeDamageOverTime : TankAbilityNode
    {
        public int totalDamage;
        
        /// <summary>
        /// Damage already dealt during the current use; each tick deals only the difference between
        /// the new running total and this value.
        /// </summary>
        protected int _lastGivenDamage;
        
        public override void OnUsed()
        {
            _lastGivenDamage = 0;
        }

        public override void OnTicked()
        {
            base.OnTicked();

            // Running total owed so far, rounded down. With totalDamage 100, a tick at
            // normalizedUseTime 0.25 gives 25 and deals 25; a tick at 0.37 gives 37 and deals 12.
            int totalDamage = Mathf.FloorToInt(_ability.normalizedUseTime * this.totalDamage);
            // Skips ticks where rounding has not yet reached a new whole point, so no tank is ever
            // dealt zero damage.
            if (totalDamage > _lastGivenDamage)
            {
                for (int i = 0; i < _ability.tankProvider.tanks.Count; ++i)
                {
                    Tank tank = _ability.tankProvider.tanks[i];
                    if (tank == null || tank.IsTeammate(_ability.player))
                        continue;
                    
                    tank.Damage(_ability.player, totalDamage - _lastGivenDamage, true);
                }

                // Updated after the loop, so every listed enemy gets the same increment on this
                // tick.
                _lastGivenDamage = totalDamage;
            }
        }

        public override void OnStopped()
        {
            _lastGivenDamage = 0;
        }
    }
}
