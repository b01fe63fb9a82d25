/*
 * Spreads totalHealth over the ability's use time and gives it in whole-number steps to teammate
 * tanks in the provider list. Each tick gives only the part of the running total not given yet.
 * The tally is reset on use and on stop, so each use starts from zero.
 */
using UnityEngine;
using UnityEngine.Networking;
using Utilities;
using Utilities.Networking;

namespace Game.TankComponents
{
    [AddComponentMenu("Ability Nodes/Health Over Time")]
    public class TankAbilityNodeHealthOverTime : TankAbilityNode
    {
        public int totalHealth;
        
        /// <summary>
        /// Health already given during the current use; each tick adds only the difference from the
        /// new running total.
        /// </summary>
        protected int _lastGivenHealth;
        
        public override void OnUsed()
        {
            _lastGivenHealth = 0;
        }

        public override void OnTicked()
        {
            base.OnTicked();

            // Running total owed so far, rounded down. With totalHealth 50, normalizedUseTime 0.5
            // gives 25; a later tick at 0.59 gives 29, so each teammate gets 4 more.
            int totalHealth = Mathf.FloorToInt(_ability.normalizedUseTime * this.totalHealth);
            // Ticks where rounding has not reached a new whole point are skipped, so zero amounts
            // are never given.
            if (totalHealth > _lastGivenHealth)
            {
                for (int i = 0; i < _ability.tankProvider.tanks.Count; ++i)
                {
                    Tank tank = _ability.tankProvider.tanks[i];
                    if (tank == null || !tank.IsTeammate(_ability.player))
                        continue;
                    
                    tank.GiveHealth(_ability.player, totalHealth - _lastGivenHealth, false);
                }

                // Set after the loop, so every teammate receives the same step on this tick.
                _lastGivenHealth = totalHealth;
            }
        }

        public override void OnStopped()
        {
            _lastGivenHealth = 0;
        }
    }
}
