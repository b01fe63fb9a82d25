/*
 * Mouse button reader using the same NONE, PRESSED, HELD, RELEASED cycle, restricted to a viewport
 * area and to clicks that do not land on UI.
 */
using UnityEngine;

namespace Utilities.Input
{
    public class ButtonInputMouse : ButtonInput
    {
        protected   ButtonInputConfigurationMouse    _mouseConfiguration;
    
        public ButtonInputMouse(ButtonInputConfigurationMouse configuration)
        {
            _mouseConfiguration = configuration;
        }
        
        public override void Update(TouchInput[] inputs)
        {
            if (inputState == ButtonInputState.RELEASED)
                inputState = ButtonInputState.NONE;
        
            if (inputState == ButtonInputState.PRESSED)
                inputState = ButtonInputState.HELD;

            if (inputState == ButtonInputState.NONE)
            {
                // All three must hold on the frame the button goes down. ValidateInputIndex
                // rejects the click when a UI object is selected or under the pointer, and the
                // cursor must be inside the area.
                if (UnityEngine.Input.GetMouseButtonDown(_mouseConfiguration.mouseIndex) &&
                    ValidateInputIndex(_mouseConfiguration.mouseIndex) &&
                    ValidateInputPosition(_mouseConfiguration.allowedViewportArea, UnityEngine.Input.mousePosition))
                {
                    inputState = ButtonInputState.PRESSED;
                }
            }
                
            if (inputState == ButtonInputState.HELD)
            {
                // Leaving the area releases the press even while the button is still down, and
                // only a new down event inside the area starts it again.
                if (UnityEngine.Input.GetMouseButtonUp(_mouseConfiguration.mouseIndex) || !ValidateInputPosition(_mouseConfiguration.allowedViewportArea, UnityEngine.Input.mousePosition))
                    inputState = ButtonInputState.RELEASED;
            }
        }
    }
}
