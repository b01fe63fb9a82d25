/*
 * Reports, as axis, the screen position or per-frame delta of the first configured touch slot that
 * is active and inside the allowed area.
 */
using UnityEngine;

namespace Utilities.Input
{
    public class AxisInputTouch : AxisInput
    {
        protected   AxisInputConfigurationTouch     _touchConfiguration;
    
        public AxisInputTouch(AxisInputConfigurationTouch configuration)
        {
            _touchConfiguration = configuration;
        }
    
        public override void Update(TouchInput[] inputs)
        {
            // Slots are tried in touchIndices order and the first match wins; -1 marks that none
            // matched.
            int inputIndex = -1;
            for (int touchArrayIndex = 0; touchArrayIndex < _touchConfiguration.touchIndices.Length; touchArrayIndex++)
            {
                TouchInput input = inputs[_touchConfiguration.touchIndices[touchArrayIndex]];
                if (input.inputPhase != InputPhase.NONE && ValidateInputPosition(_touchConfiguration.allowedViewportArea, input.position))
                {
                    inputIndex = _touchConfiguration.touchIndices[touchArrayIndex];
                    break;
                }
            }
            
            // With no matching touch input is false and axis keeps its previous value.
            input = inputIndex >= 0;
            if (input)
            {
                axis = _touchConfiguration.type == AxisInputType.POSITION ? inputs[inputIndex].position : inputs[inputIndex].deltaPosition;
            }
        }
    }
}
