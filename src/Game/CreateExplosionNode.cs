/*
 * Builds an explosion at the owning item's position from inspector curves for radius, damage and
 * healing. Awake creates one runtime damage-settings object and one heal-settings object per
 * configured entry. Each CreateExplosion call refills those same objects in place before handing
 * the arrays to Explode. GetDamageRange and GetHealRange evaluate the same curves, without the
 * item's damage multiplier or bonus, to report the lowest and highest possible values. The time,
 * hold-time and shot limits come from the radius curve alone.
 */
using UnityEngine;

namespace Game
{
    [System.Serializable]
    public class CreateExplosionNodeDamageSettings
    {
        /// <summary>
        /// Each entry's center and edge curves are evaluated separately into centerDamage and
        /// edgeDamage on the runtime settings, and both feed the reported range.
        /// </summary>
        public TankSpawnedItemCurve explosionCenterDamage;
        public TankSpawnedItemCurve explosionEdgeDamage;

        /// <summary>
        /// The default mask is the complement of DetonationZone and Extra1 combined, so every other
        /// flag is set.
        /// </summary>
        [EnumMask]
        public DamageReceiverCollisionFlags collisionFlags = ~(DamageReceiverCollisionFlags.DetonationZone | DamageReceiverCollisionFlags.Extra1);
    }

    [System.Serializable]
    public class CreateExplosionNodeHealSettings
    {
        public TankSpawnedItemCurve explosionCenterHealing;
        public TankSpawnedItemCurve explosionEdgeHealing;

        /// <summary>
        /// By default, healing applies only to the teammate flag.
        /// </summary>
        [EnumMask]
        public TankTeamFlags collisionFlags = TankTeamFlags.TankTeammate;
    }

    public abstract class CreateExplosionNode<T, U> : SpawnNetworkObjectNode<T, U, Explosion> where T : TankSpawnedItem<T, U> where U : ITankSpawnedItemEventListener
    {
        public TankSpawnedItemCurve explosionRadius;
        public CreateExplosionNodeDamageSettings[] damageSettings;
        public CreateExplosionNodeHealSettings[] healSettings;

        /// <summary>
        /// Only explosionRadius is consulted, so damage and heal curves that vary with time, hold
        /// time or shots do not raise these limits.
        /// </summary>
        public override float maxTime { get { return TankSpawnedItemCurveMaxTime(explosionRadius, TankSpawnedItemCurveType.Time); } }
        public override float maxHoldTime { get { return TankSpawnedItemCurveMaxTime(explosionRadius, TankSpawnedItemCurveType.HoldTime); } }
        public override int maxShots { get { return Mathf.FloorToInt(TankSpawnedItemCurveMaxTime(explosionRadius, TankSpawnedItemCurveType.Shots)); } }

        protected ExplosionDamageSettings[] _explosionDamageSettings;
        protected ExplosionHealSettings[] _explosionHealSettings;

        protected override void Awake()
        {
            base.Awake();

            // These arrays take their sizes from the inspector arrays here, and CreateExplosion
            // indexes both with the same indices. The lengths of damageSettings and healSettings
            // must therefore not change after Awake.
            _explosionDamageSettings = new ExplosionDamageSettings[damageSettings.Length];

            for (int i = 0; i < _explosionDamageSettings.Length; ++i)
                _explosionDamageSettings[i] = new ExplosionDamageSettings();

            _explosionHealSettings = new ExplosionHealSettings[healSettings.Length];

            for (int i = 0; i < _explosionHealSettings.Length; ++i)
                _explosionHealSettings[i] = new ExplosionHealSettings();
        }

        public override FloatRange GetDamageRange(DamageReceiverCollisionFlags flags, float time, float holdTime, int shotNumber)
        {
            // Starting min at float.MaxValue and max at float.MinValue lets the first entry
            // overwrite both. With no entries the seeds survive, min exceeds max, and a default
            // range is returned. Example: entries (center 50, edge 10) and (30, 20) give min 10
            // and max 50.
            var damageRange = new FloatRange(float.MaxValue, float.MinValue);

            for (int i = 0; i < damageSettings.Length; ++i)
            {
                float centerDamage = damageSettings[i].explosionCenterDamage.Evaluate(time, holdTime, shotNumber);
                float edgeDamage = damageSettings[i].explosionEdgeDamage.Evaluate(time, holdTime, shotNumber);

                damageRange.min = Mathf.Min(Mathf.Min(centerDamage, edgeDamage), damageRange.min);
                damageRange.max = Mathf.Max(Mathf.Max(centerDamage, edgeDamage), damageRange.max);
            }

            if (damageRange.min > damageRange.max)
                return default(FloatRange);

            return damageRange;
        }

        public override FloatRange GetHealRange(float time, float holdTime, int shotNumber)
        {
            // This uses the same seeding as GetDamageRange, so an empty healSettings array also
            // yields the default FloatRange.
            var healRange = new FloatRange(float.MaxValue, float.MinValue);

            for (int i = 0; i < healSettings.Length; ++i)
            {
                float healCenterHealing = healSettings[i].explosionCenterHealing.Evaluate(time, holdTime, shotNumber);
                float healEdgeHealing = healSettings[i].explosionEdgeHealing.Evaluate(time, holdTime, shotNumber);

                healRange.min = Mathf.Min(Mathf.Min(healCenterHealing, healEdgeHealing), healRange.min);
                healRange.max = Mathf.Max(Mathf.Max(healCenterHealing, healEdgeHealing), healRange.max);
            }

            if (healRange.min > healRange.max)
                return default(FloatRange);

            return healRange;
        }

        protected virtual void CreateExplosion()
        {
            // The prefab is spawned before any curve is evaluated. If SpawnPrefab returns null,
            // nothing is computed or exploded.
            var explosion = SpawnPrefab(_tankSpawnedItem.transform.position);

            if (explosion == null)
                return;

            float radius = EvaluateTankSpawnedItemCurve(explosionRadius);

            for (int i = 0; i < damageSettings.Length; ++i)
            {
                // The multiplier is applied and the result floored before additionalDamage is
                // added. Example: a curve value of 25, multiplier 1.5 and bonus 3 give floor(37.5)
                // + 3 = 40.
                _explosionDamageSettings[i].centerDamage = Mathf.FloorToInt(EvaluateTankSpawnedItemCurve(damageSettings[i].explosionCenterDamage) * _tankSpawnedItem.damageMultiplier) + _tankSpawnedItem.additionalDamage;
                _explosionDamageSettings[i].edgeDamage = Mathf.FloorToInt(EvaluateTankSpawnedItemCurve(damageSettings[i].explosionEdgeDamage) * _tankSpawnedItem.damageMultiplier) + _tankSpawnedItem.additionalDamage;
                _explosionDamageSettings[i].collisionFlags = damageSettings[i].collisionFlags;
            }

            for (int i = 0; i < healSettings.Length; ++i)
            {
                // Healing only floors the curve value; the damage multiplier and additional damage
                // do not affect it.
                _explosionHealSettings[i].centerHealing = Mathf.FloorToInt(EvaluateTankSpawnedItemCurve(healSettings[i].explosionCenterHealing));
                _explosionHealSettings[i].edgeHealing = Mathf.FloorToInt(EvaluateTankSpawnedItemCurve(healSettings[i].explosionEdgeHealing));
                _explosionHealSettings[i].collisionFlags = healSettings[i].collisionFlags;
            }

            // The reused arrays are passed as they are, so Explode sees the values written just
            // above in this call.
            explosion.Explode(_tankSpawnedItem.player, radius, _explosionDamageSettings, _explosionHealSettings, false);
        }
    }
}
