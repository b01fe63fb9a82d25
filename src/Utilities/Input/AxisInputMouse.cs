/*
 * Reads the mouse each Update. input is true only while the cursor lies inside the allowed
 * viewport area, and then axis becomes the cursor's screen position or the scroll delta, depending
 * on the configured type.
 */
using UnityEngine;

namespace Utilities.Input
{
    public class AxisInputMouse : AxisInput
    {
        protected   AxisInputConfigurationMouse     _mouseConfiguration;
    
        public AxisInputMouse(AxisInputConfigurationMouse configuration)
        {
            _mouseConfiguration = configuration;
        }
    
        public override void Update(TouchInput[] inputs)
        {
            input = ValidateInputPosition(_mouseConfiguration.allowedViewportArea, UnityEngine.Input.mousePosition);
            
            // Outside the area axis keeps its last value, so callers should check input first.
            if (input)
            {
                axis =  _mouseConfiguration.type == AxisInputType.POSITION ? 
                        new Vector2(UnityEngine.Input.mousePosition.x, UnityEngine.Input.mousePosition.y) : 
                        UnityEngine.Input.mouseScrollDelta;
            }
        }
    }
}
