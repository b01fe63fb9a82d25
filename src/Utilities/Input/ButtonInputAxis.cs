/*
 * Treats a named input axis as a button. NONE turns PRESSED when the axis value reaches
 * minimumValue, PRESSED turns HELD on the next Update, HELD turns RELEASED once the value drops
 * below it, and RELEASED returns to NONE on the next Update.
 */
using UnityEngine;

namespace Utilities.Input
{
    public class ButtonInputAxis : ButtonInput
    {
        protected   ButtonInputConfigurationAxis    _axisConfiguration;
    
        public ButtonInputAxis(ButtonInputConfigurationAxis configuration)
        {
            _axisConfiguration = configuration;
        }
        
        public override void Update(TouchInput[] inputs)
        {
            // Both decay steps run before the checks, so PRESSED and RELEASED are each visible for
            // exactly one Update.
            if (inputState == ButtonInputState.RELEASED)
                inputState = ButtonInputState.NONE;
        
            if (inputState == ButtonInputState.PRESSED)
                inputState = ButtonInputState.HELD;
        
            if (inputState == ButtonInputState.NONE)
            {
                if (UnityEngine.Input.GetAxis(_axisConfiguration.axis) >= _axisConfiguration.minimumValue)
                    inputState = ButtonInputState.PRESSED;
            }
            
            if (inputState == ButtonInputState.HELD)
            {
                if (UnityEngine.Input.GetAxis(_axisConfiguration.axis) < _axisConfiguration.minimumValue)
                    inputState = ButtonInputState.RELEASED;
            }
        }
    }
}
