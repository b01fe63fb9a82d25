/*
 * Runs the NONE, PRESSED, HELD, RELEASED cycle of the other button readers, driven by Unity's
 * key-down and key-up events for the configured key.
 */
using UnityEngine;

namespace Utilities.Input
{
    public class ButtonInputKey : ButtonInput
    {
        protected   ButtonInputConfigurationKey    _keyConfiguration;
    
        public ButtonInputKey(ButtonInputConfigurationKey configuration)
        {
            _keyConfiguration = configuration;
        }

        public override void Update(TouchInput[] inputs)
        {
            if (inputState == ButtonInputState.RELEASED)
                inputState = ButtonInputState.NONE;
        
            if (inputState == ButtonInputState.PRESSED)
                inputState = ButtonInputState.HELD;
            
            // Only the down event starts a press, so a key that is already down when tracking
            // begins is not reported until it is pressed again.
            if (inputState == ButtonInputState.NONE)
            {
                if (UnityEngine.Input.GetKeyDown(_keyConfiguration.key))
                    inputState = ButtonInputState.PRESSED;
            }

            if (inputState == ButtonInputState.HELD)
            {
                if (UnityEngine.Input.GetKeyUp(_keyConfiguration.key))
                    inputState = ButtonInputState.RELEASED;
            }
        }
    }
}
