/*
 * Wraps an animation curve that is sampled by either hold time or shot number, depending on
 * curveType.
 */
using System;
using UnityEngine;

namespace Game
{
    [Serializable]
    public class TankTurretFireCurve : SelectableAnimationCurve
    {
        public TankTurretFireCurveType curveType;

        public float Evaluate(int shotNumber)
        {
            return curve.Evaluate(shotNumber);
        }

        public float Evaluate(float holdTime)
        {
            return curve.Evaluate(holdTime);
        }

        /// <summary>
        /// Example: with holdTime 0.8 and shotNumber 3, a HoldTime curve samples at 0.8 and any
        /// other curveType samples at 3.
        /// </summary>
        public float Evaluate(float holdTime, int shotNumber)
        {
            if (curveType == TankTurretFireCurveType.HoldTime)
            {
                return curve.Evaluate(holdTime);
            }
            else
            {
                return curve.Evaluate(shotNumber);
            }
        }
    }
}
