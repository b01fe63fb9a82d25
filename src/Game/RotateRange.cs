/*
 * Swings an item back and forth across an angular range centred on its starting direction.
 * GetInitialRotation moves it to the negative edge on creation. GetDeltaRotation returns the
 * change between the item's stored time and a new time, either sliding along a ping-pong path with
 * GetRotation or jumping between the two edges. The node listens to both OnCreated and OnUpdated.
 */
using UnityEngine;

namespace Game
{
    public abstract class RotateRange<T, U> : TankSpawnedItemNode<T, U> where T : TankSpawnedItem<T, U> where U : ITankSpawnedItemEventListener
    {
        public TankSpawnedItemCurve rotationRange;
        public TankSpawnedItemCurve rotationRate;
        public RotateRangeInterpolation interpolation;

        public override float maxTime { get { return Mathf.Max(TankSpawnedItemCurveMaxTime(rotationRange, TankSpawnedItemCurveType.Time), TankSpawnedItemCurveMaxTime(rotationRate, TankSpawnedItemCurveType.Time)); } }
        public override float maxHoldTime { get { return Mathf.Max(TankSpawnedItemCurveMaxTime(rotationRange, TankSpawnedItemCurveType.HoldTime), TankSpawnedItemCurveMaxTime(rotationRate, TankSpawnedItemCurveType.HoldTime)); } }
        public override int maxShots { get { return Mathf.FloorToInt(Mathf.Max(TankSpawnedItemCurveMaxTime(rotationRange, TankSpawnedItemCurveType.Shots), TankSpawnedItemCurveMaxTime(rotationRate, TankSpawnedItemCurveType.Shots))); } }

        public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
        {
            return type == TankSpawnedItemEventListenerType.OnUpdated || type == TankSpawnedItemEventListenerType.OnCreated;
        }

        protected float GetInitialRotation()
        {
            // A 60-degree range at time 0 gives -30, which matches GetRotation's value at time 0.
            return rotationRange.Evaluate(0f, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber) * -0.5f;
        }

        protected float GetDeltaRotation(float time)
        {
            float angularRange = rotationRange.Evaluate(time, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
            float interpolationTime = rotationRate.Evaluate(time, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);

            float rotation;

            if (interpolation == RotateRangeInterpolation.Closest)
            {
                // The result is the difference of two absolute positions on the ping-pong path, so
                // repeated updates do not build up drift.
                float initialRotation = GetRotation(time, angularRange, interpolationTime);
                float oldRotation = GetRotation(_tankSpawnedItem.time, angularRange, interpolationTime);

                rotation = initialRotation - oldRotation;
            }
            else
            {
                // Each time is rounded to a whole count of intervals. A full-range jump happens
                // only when the count changes by an odd number. Example: an interval of 1, stored
                // time 0.4 (0 steps) and new time 0.6 (1 step) give an odd difference with an odd
                // step count, so the result is +range. An even change returns 0.
                int stepsPassed = Mathf.FloorToInt(_tankSpawnedItem.time / interpolationTime + 0.5f);
                int steps = Mathf.FloorToInt(time / interpolationTime + 0.5f);

                if ((steps - stepsPassed) % 2 != 0)
                    rotation = steps % 2 == 0 ? -angularRange : angularRange;
                else
                    rotation = 0f;
            }

            return rotation;
        }

        protected float GetRotation(float time, float range, float rate)
        {
            // Example: time 1.25 with rate 1 gives one loop, which is odd, so progress 0.25
            // becomes 0.75 and the result is range/4. Time 2.5 gives two loops, and progress 0.5
            // yields 0.
            float progress = time / rate;
            float loops = Mathf.Floor(progress);

            progress -= loops;

            //Reverse progress on the way back
            if ((int)loops % 2 == 1)
                progress = 1f - progress;

            return Mathf.Lerp(range * -0.5f, range * 0.5f, progress);
        }
    }
}
