/*
 * An abstract node that listens only to OnUpdated. It turns a rate curve into the rotation for the
 * step between the item's stored time and a new time. GetDeltaRotation multiplies the rate at the
 * new time by the elapsed time: a rate of 90 with 0.1 elapsed gives 9.
 */
using UnityEngine;

namespace Game
{
    public abstract class Rotate<T, U> : TankSpawnedItemNode<T, U> where T : TankSpawnedItem<T, U> where U : ITankSpawnedItemEventListener
    {
        public TankSpawnedItemCurve rotationRate;

        public override float maxTime { get { return TankSpawnedItemCurveMaxTime(rotationRate, TankSpawnedItemCurveType.Time); } }
        public override float maxHoldTime { get { return TankSpawnedItemCurveMaxTime(rotationRate, TankSpawnedItemCurveType.HoldTime); } }
        public override int maxShots { get { return Mathf.FloorToInt(TankSpawnedItemCurveMaxTime(rotationRate, TankSpawnedItemCurveType.Shots)); } }

        public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
        {
            return type == TankSpawnedItemEventListenerType.OnUpdated;
        }

        protected float GetDeltaRotation(float time)
        {
            // The rate is sampled only at the new time, so changes in the curve within the step
            // are not integrated.
            return rotationRate.Evaluate(time, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber) * (time - _tankSpawnedItem.time);
        }
    }
}
