/*
 * Shared base types for items a tank fires or spawns. TankSpawnedItem declares the abstract setup
 * and placement API. TankSpawnedItemCurve chooses which input drives its curve: time, shot number,
 * or by default hold time. TankSpawnedItemStats gathers per-node limits into the largest max hold
 * time, max time and max shot count found across an item's nodes.
 */
using Game.TankComponents;
using Utilities;
using Utilities.Networking;
using UnityEngine;

namespace Game
{
    public abstract class TankSpawnedItem : NetworkWorldDynamicMonoBehaviour
    {
        public abstract void SetInitialValues(TankPlayer.TankPlayerReference player, Vector2 direction, Vector2 initialVelocity,
            float holdTime, int shotNumber, float time, float damageMultiplier, int additionalDamage);

        public abstract float GetMaximumHoldTime();

        public abstract bool CanBeFiredAtLocation(Vector2 location);

        public abstract bool CanBeCreatedAtLocation(Vector2 location);
    }

    // Generic animation curve for TankSpawnedItems (determining trigerring-side damage based on time passed, hold time or shot number).
    [System.Serializable]
    public class TankSpawnedItemCurve : SelectableAnimationCurve
    {
        public TankSpawnedItemCurveType curveType;

        /// <summary>
        /// Any curve type other than Time or Shots falls through to hold time. For example, a Shots
        /// curve with shotNumber 3 is evaluated at 3.0.
        /// </summary>
        public float Evaluate(float time, float holdTime, int shotNumber)
        {
            switch (curveType)
            {
                case TankSpawnedItemCurveType.Time:
                    return curve.Evaluate(time);

                case TankSpawnedItemCurveType.Shots:
                    return curve.Evaluate(shotNumber);
            }

            return curve.Evaluate(holdTime);
        }
    }

    public class TankSpawnedItemStats
    {
        // Protected fields.

        protected TankSpawnedItemNode[] _nodes;


        // Public properties.

        public float maxHoldTime { get; protected set; }

        public float maxTime { get; protected set; }

        public int maxShots { get; protected set; }


        // Public initialization methods.

        public TankSpawnedItemStats(TankSpawnedItemNode[] nodes)
        {
            _nodes = nodes;

            // The properties start at 0, so nodes reporting the -1 default never lower the result,
            // and an empty array leaves all three at 0. For example, node maxTime values of -1 and
            // 2.5 give 2.5.
            for (int i = 0; i < nodes.Length; ++i)
            {
                maxHoldTime = Mathf.Max(maxHoldTime, nodes[i].maxHoldTime);
                maxTime = Mathf.Max(maxTime, nodes[i].maxTime);
                maxShots = Mathf.Max(maxShots, nodes[i].maxShots);
            }
        }
    }
}
