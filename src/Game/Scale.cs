/*
 * Scales either scaleTransform or the item's own transform by a curve value, always relative to
 * the scale captured in Awake. When the curve is delayed or driven by hold time or shot number,
 * the node listens only for OnCreated and applies the value once. Otherwise it listens to
 * OnUpdated, and time-driven scaling goes through the protected OnTimeChanged.
 */
using UnityEngine;

namespace Game
{
    public abstract class Scale<T, U> : TankSpawnedItemNode<T, U> where T : TankSpawnedItem<T, U> where U : ITankSpawnedItemEventListener
    {
        public TankSpawnedItemCurve scaleCurve;
        public Transform scaleTransform;

        /// <summary>
        /// This is captured once, before any scaling, so each application multiplies the original
        /// scale instead of compounding earlier results.
        /// </summary>
        protected Vector3 _defaultScale;

        public override float maxTime { get { return TankSpawnedItemCurveMaxTime(scaleCurve, TankSpawnedItemCurveType.Time); } }
        public override float maxHoldTime { get { return TankSpawnedItemCurveMaxTime(scaleCurve, TankSpawnedItemCurveType.HoldTime); } }
        public override int maxShots { get { return Mathf.FloorToInt(TankSpawnedItemCurveMaxTime(scaleCurve, TankSpawnedItemCurveType.Shots)); } }

        protected override void Awake()
        {
            base.Awake();

            // A null scaleTransform means the item itself is the target, both here and on every
            // later scale change.
            if (scaleTransform == null)
                _defaultScale = _tankSpawnedItem.transform.localScale;
            else
                _defaultScale = scaleTransform.localScale;
        }

        public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
        {
            // A delayed curve of Time type also receives only OnCreated, where the Time case sets
            // 1, so on creation it just restores the default scale.
            if (scaleCurve.type == TankSpawnedItemCurve.Type.Delayed
                || scaleCurve.curveType == TankSpawnedItemCurveType.HoldTime
                || scaleCurve.curveType == TankSpawnedItemCurveType.Shots)
                return type == TankSpawnedItemEventListenerType.OnCreated;
            else
                return type == TankSpawnedItemEventListenerType.OnUpdated;
        }

        public override void OnCreated()
        {
            base.OnCreated();

            float scale;

            switch (scaleCurve.curveType)
            {
                case TankSpawnedItemCurveType.Time:
                    scale = 1f; //This should happen through OnTimeChanged
                    break;
                case TankSpawnedItemCurveType.Shots:
                    // The raw curve is evaluated directly, with the shot number as input, so shot
                    // 3 yields curve(3).
                    scale = scaleCurve.curve.Evaluate(_tankSpawnedItem.shotNumber);
                    break;
                case TankSpawnedItemCurveType.HoldTime:
                    scale = scaleCurve.curve.Evaluate(_tankSpawnedItem.holdTime);
                    break;
                default:
                    scale = 1f;
                    break;
            }

            if (scaleTransform == null)
                _tankSpawnedItem.transform.localScale = _defaultScale * scale;
            else
                scaleTransform.localScale = _defaultScale * scale;
        }

        protected void OnTimeChanged(float time)
        {
            float scale;

            switch (scaleCurve.curveType)
            {
                case TankSpawnedItemCurveType.Time:
                    // Curves of other types get 1 here, which restores the default scale whenever
                    // this runs for them.
                    scale = scaleCurve.curve.Evaluate(time);
                    break;
                default:
                    scale = 1f;
                    break;
            }

            if (scaleTransform == null)
                _tankSpawnedItem.transform.localScale = _defaultScale * scale;
            else
                scaleTransform.localScale = _defaultScale * scale;
        }
    }
}
