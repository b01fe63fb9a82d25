/*
 * Spawns a fan of child items from a point, spread evenly across a cone around a normal, with
 * random jitter added to each item. CreateItems works out the count and spacing from curves and
 * calls CreateItem once per direction. CreateItem offsets, jitters, checks and spawns a single
 * item. Each item receives the parent's player, hold time, shot number and damage modifiers, with
 * its time set to 0. The limit properties take the largest value across all four curves.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game
{
    public abstract class CreateTankSpawnedItemsNode<T, U> : SpawnNetworkObjectNode<T, U, TankSpawnedItem> where T : TankSpawnedItem<T, U> where U : ITankSpawnedItemEventListener
    {
        public TankSpawnedItemCurve createdProjectiles;
        public TankSpawnedItemCurve coneAngle;
        public TankSpawnedItemCurve randomConeAngle;
        public TankSpawnedItemCurve velocityInheritance;

        public override float maxTime { get { return GetMaxValue(TankSpawnedItemCurveType.Time); } }
        public override float maxHoldTime { get { return GetMaxValue(TankSpawnedItemCurveType.HoldTime); } }
        public override int maxShots { get { return Mathf.FloorToInt(GetMaxValue(TankSpawnedItemCurveType.Shots)); } }

        protected virtual void CreateItems(Vector2 point, Vector2 normal, Vector2 initialVelocity)
        {
            // The velocity is scaled once, before the loop, so every item inherits the same
            // vector.
            initialVelocity *= EvaluateTankSpawnedItemCurve(velocityInheritance);
            // The count is floored: 2.9 gives 2, and a value below 1 creates nothing.
            int numProjectiles = Mathf.FloorToInt(EvaluateTankSpawnedItemCurve(createdProjectiles));
            float startAngle;
            float deltaAngle;

            if (numProjectiles > 1)
            {
                float coneRadians = EvaluateTankSpawnedItemCurve(coneAngle);

                // For a cone of 360 or more, the count is the divisor, so the first and last items
                // do not overlap: 360 with 4 items steps by 90 from -180, giving -180, -90, 0 and
                // 90. Narrower cones divide by count minus 1 so that both edges are used: 90 with
                // 3 items gives -45, 0 and 45.
                if (Mathf.Approximately(coneRadians, 360f) || coneRadians > 360f)
                    deltaAngle = coneRadians / numProjectiles;
                else
                    deltaAngle = coneRadians / (numProjectiles - 1);
                
                startAngle = -coneRadians * 0.5f;
            }
            else
            {
                // A single item goes straight along the normal.
                startAngle = 0f;
                deltaAngle = 0f;
            }

            for (int i = 0; i < numProjectiles; ++i)
            {
                float offsetAngle = startAngle + (deltaAngle * i);
                Vector2 itemDirection = OffsetDirection(normal, offsetAngle);
                
                CreateItem(point, itemDirection, initialVelocity);
            }
        }

        protected virtual void CreateItem(Vector2 point, Vector2 normal, Vector2 initialVelocity)
        {
            // Padding pushes the point along the un-jittered direction. z is copied from the
            // parent because converting from Vector2 leaves it at 0.
            Vector3 prefabPoint = point + (normal * GetProjectilePadding());
            prefabPoint.z = _tankSpawnedItem.transform.position.z;

            // Half of the curve value is allowed on each side, so a value of 20 gives an offset
            // drawn uniformly from -10 to 10.
            float randomConeRadians = EvaluateTankSpawnedItemCurve(randomConeAngle) * 0.5f;
            float coneOffset = Mathf.Lerp(-randomConeRadians, randomConeRadians, Random.value);

            Vector2 prefabDirection = OffsetDirection(normal, coneOffset);

            // A rejected location skips this item silently; the others are still attempted.
            if (prefab.CanBeCreatedAtLocation(prefabPoint) == false)
                return;

            var item = SpawnPrefab(prefabPoint);

            if (item == null)
                return;

            item.SetInitialValues(_tankSpawnedItem.player, prefabDirection, initialVelocity, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber, 0f, _tankSpawnedItem.damageMultiplier, _tankSpawnedItem.additionalDamage);
        }

        protected virtual float GetProjectilePadding()
        {
            return 0f;
        }

        protected Vector2 OffsetDirection(Vector2 direction, float angle)
        {
            // The direction is rotated about the z axis by the angle in degrees.
            return Quaternion.AngleAxis(angle, Vector3.forward) * direction;
        }

        protected float GetMaxValue(TankSpawnedItemCurveType valueType)
        {
            return Mathf.Max(Mathf.Max(TankSpawnedItemCurveMaxTime(createdProjectiles, valueType), TankSpawnedItemCurveMaxTime(coneAngle, valueType)), Mathf.Max(TankSpawnedItemCurveMaxTime(randomConeAngle, valueType), TankSpawnedItemCurveMaxTime(velocityInheritance, valueType)));
        }
    }
}
