/*
 * Groups a tank's numeric stats into one serializable object that can be overwritten from another
 * instance or summed with one, field by field, across all nine fields.
 */
using System;

namespace Game.TankComponents
{
    [Serializable]
    public class Stats
    {
        public int maxHealth;
        public int maxShield;
        public int maxOvershield;
        public float damageMultiplier;
        public int additionalDamage;
        public float maxVelocity;
        public float levelChargeMultiplier;
        public float abilityChargeMultiplier;
        public float healthPickupMultiplier;

        /// <summary>
        /// Copies each value into this instance, so the target keeps its own object instead of
        /// sharing a reference to the source.
        /// </summary>
        public void CopyFrom(Stats stats)
        {
            maxHealth = stats.maxHealth;
            maxShield = stats.maxShield;
            maxOvershield = stats.maxOvershield;
            damageMultiplier = stats.damageMultiplier;
            additionalDamage = stats.additionalDamage;
            maxVelocity = stats.maxVelocity;
            levelChargeMultiplier = stats.levelChargeMultiplier;
            abilityChargeMultiplier = stats.abilityChargeMultiplier;
            healthPickupMultiplier = stats.healthPickupMultiplier;
        }

        /// <summary>
        /// Multipliers are summed like the other fields, so they combine additively: a
        /// damageMultiplier of 1.0 plus 0.25 gives 1.25.
        /// </summary>
        public void Add(Stats stats)
        {
            maxHealth += stats.maxHealth;
            maxShield += stats.maxShield;
            maxOvershield += stats.maxOvershield;
            damageMultiplier += stats.damageMultiplier;
            additionalDamage += stats.additionalDamage;
            maxVelocity += stats.maxVelocity;
            levelChargeMultiplier += stats.levelChargeMultiplier;
            abilityChargeMultiplier += stats.abilityChargeMultiplier;
            healthPickupMultiplier += stats.healthPickupMultiplier;
        }
    }
}
