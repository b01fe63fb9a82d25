/*
 * Generic base for behaviour nodes attached to a tank-spawned item. In Awake it finds the item of
 * type T on the same GameObject and registers the listener returned by GetEventListener with it.
 * It provides empty virtual lifecycle handlers and helpers that evaluate curves against the item's
 * time, hold time and shot number. It also measures a curve's last key time and its value
 * extremes. The non-generic TankSpawnedItemNode supplies the default limits: -1 for the max
 * properties and zero damage and heal ranges.
 */
using Utilities;
using UnityEngine;

namespace Game
{
    public abstract class TankSpawnedItemNode<T, U> : TankSpawnedItemNode, ITankSpawnedItemEventListener
        where T : TankSpawnedItem<T, U>
        where U : ITankSpawnedItemEventListener
    {
        // Protected fields.

        protected T _tankSpawnedItem;


        // Protected methods.

        protected abstract U GetEventListener();

        /// <summary>
        /// Unity calls this on its own. Subclasses that override it must call base.Awake, as
        /// SpawnNetworkObjectNode does, or the node is never registered with the item.
        /// </summary>
        protected virtual void Awake()
        {
            // Requires a T component on the same GameObject; without one, the next line
            // dereferences null.
            _tankSpawnedItem = GetComponent<T>();
            _tankSpawnedItem.RegisterEventListener(GetEventListener());
        }

        /// <summary>
        /// By default the node opts into no message types; subclasses override this to receive
        /// specific ones.
        /// </summary>
        public virtual bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
        {
            return false;
        }

        // Event methods. Should keep sorted.

        public virtual void OnCreated()
        {

        }

        public virtual void OnDestroyed()
        {

        }

        public virtual void OnActivate()
        {

        }

        public virtual void OnDeactivate()
        {

        }

        // Common animation curve handling methods, as used by tank spawned items.

        protected virtual float EvaluateTankSpawnedItemCurve(TankSpawnedItemCurve curve)
        {
            return curve.Evaluate(_tankSpawnedItem.time, _tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
        }

        /// <summary>
        /// Returns -1 when the curve is driven by another input, is marked unused, or has no keys,
        /// matching the base "no limit" default. Otherwise it returns the last key's time, which is
        /// the largest because Unity keeps curve keys sorted by time.
        /// </summary>
        protected virtual float TankSpawnedItemCurveMaxTime(TankSpawnedItemCurve curve, TankSpawnedItemCurveType valueType)
        {
            if (curve.curveType != valueType || curve.type == TankSpawnedItemCurve.Type.unused || curve.curve.length == 0)
            {
                return -1.0f;
            }
            return curve.curve[curve.curve.length - 1].time;
        }

        protected virtual float TankSpawnedItemCurveMaxValue(TankSpawnedItemCurve curve)
        {
            return AnimationCurveMaxValue(curve.curve);
        }

        protected virtual FloatRange TankSpawnedItemCurveValueRange(TankSpawnedItemCurve curve)
        {
            return AnimationCurveValueRange(curve.curve);
        }

        /// <summary>
        /// Turret fire curves take only hold time and shot number; the item's elapsed time is not
        /// used.
        /// </summary>
        protected virtual float EvaluateTankTurretFireCurve(TankTurretFireCurve curve)
        {
            return curve.Evaluate(_tankSpawnedItem.holdTime , _tankSpawnedItem.shotNumber);
        }

        protected virtual float TankTurretFireCurveMaxTime(TankTurretFireCurve curve, TankTurretFireCurveType type)
        {
            if (curve.curveType != type || curve.type == TankTurretFireCurve.Type.unused || curve.curve.length == 0)
            {
                return -1.0f;
            }
            return curve.curve[curve.curve.length - 1].time;
        }

        protected virtual float TankTurretFireCurveMaxValue(TankTurretFireCurve curve)
        {
            return AnimationCurveMaxValue(curve.curve);
        }

        protected virtual FloatRange TankTurretFireCurveValueRange(TankTurretFireCurve curve)
        {
            return AnimationCurveValueRange(curve.curve);
        }

        // Utility methods

        protected virtual float AnimationCurveMaxValue(AnimationCurve curve)
        {
            // For an empty curve the result stays at float.MinValue.
            float result = float.MinValue;
            for (int index = 0; index < curve.length; index++)
            {
                result = Mathf.Max(curve[index].value, result);
            }

            return result;
        }

        protected virtual FloatRange AnimationCurveValueRange(AnimationCurve curve)
        {
            // Starts inverted so the first key sets both ends. For example, key values 2, 5 and 1
            // give min 1 and max 5. An empty curve returns min float.MaxValue and max
            // float.MinValue.
            FloatRange result = new FloatRange(float.MaxValue, float.MinValue);
            for (int index = 0; index < curve.length; index++)
            {
                result.max = Mathf.Max(curve[index].value, result.max);
                result.min = Mathf.Min(curve[index].value, result.min);
            }

            return result;
        }
    }

    public class TankSpawnedItemNode : MonoBehaviour
    {
        /// <summary>
        /// The -1 defaults are lower than the 0 that TankSpawnedItemStats starts from, so nodes
        /// that do not override these add no limit.
        /// </summary>
        public virtual float maxTime
        {
            get => -1.0f;
        }

        public virtual float maxHoldTime
        {
            get => -1.0f;
        }

        public virtual int maxShots
        {
            get => -1;
        }

        /// <summary>
        /// Nodes that deal no damage or healing keep these zero ranges.
        /// </summary>
        public virtual FloatRange GetDamageRange(DamageReceiverCollisionFlags flags, float time, float holdTime, int shotNumber)
        {
            return new FloatRange(0.0f, 0.0f);
        }

        public virtual FloatRange GetHealRange(float time, float holdTime, int shotNumber)
        {
            return new FloatRange(0.0f, 0.0f);
        }
    }
}
