/*
 * Touch axis configuration; each GetInput call builds a new AxisInputTouch that reads the touch
 * slots listed here.
 */
using UnityEngine;

namespace Utilities.Input
{
    [CreateAssetMenu(menuName="Input/Axis/Touch")]
    public class AxisInputConfigurationTouch : AxisInputConfiguration
    {
        /// <summary>
        /// Indices into the touch array passed to Update, tried in this order.
        /// </summary>
        [Header("Touch Settings")]
        public          int[]           touchIndices;
        
        public override InputPlatform   platform                { get { return InputPlatform.TOUCH; } }
        
        public override AxisInput       GetInput()
        {
            return new AxisInputTouch(this);
        }
    }
}
