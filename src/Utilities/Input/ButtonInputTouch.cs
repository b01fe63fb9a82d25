/*
 * Touch button reader on the same NONE, PRESSED, HELD, RELEASED cycle. From NONE it scans the
 * configured slots for a touch inside the area whose phase or swipe matches the configured action,
 * and remembers that slot in _touchIndex. While HELD it watches only that slot. The release comes
 * when that touch ends or moves outside the area. _touchIndex is then cleared to -1.
 */
using UnityEngine;

namespace Utilities.Input
{
    public class ButtonInputTouch : ButtonInput
    {
        protected           ButtonInputConfigurationTouch       _touchConfiguration;
        /// <summary>
        /// Slot that started the current press, or -1 when no press is being tracked.
        /// </summary>
        protected           int                                 _touchIndex;
    
        public ButtonInputTouch(ButtonInputConfigurationTouch configuration)
        {
            _touchConfiguration = configuration;
            _touchIndex = -1;
        }

        public override void Update(TouchInput[] inputs)
        {
            if (inputState == ButtonInputState.RELEASED)
                inputState = ButtonInputState.NONE;
        
            if (inputState == ButtonInputState.PRESSED)
                inputState = ButtonInputState.HELD;
                
            if (inputState == ButtonInputState.NONE)
            {
                // Slots are tried in configured order; the first one that completes the action
                // wins and the loop stops.
                for (int touchArrayIndex = 0; touchArrayIndex < _touchConfiguration.touchIndices.Length; touchArrayIndex++)
                {
                    TouchInput input = inputs[_touchConfiguration.touchIndices[touchArrayIndex]];
                    // Only the position is checked here; the configured action then decides
                    // whether this slot's gesture counts.
                    if (ValidateInputPosition(_touchConfiguration.allowedViewportArea, input.position))
                    {
                        bool inputComplete = false;
                        switch (_touchConfiguration.touchAction)
                        {
                            // PRESS needs inputPhase BEGAN on this frame's data; each swipe action
                            // needs swipePhase to equal its own direction.
                            case ButtonInputTouchAction.PRESS:      inputComplete = input.inputPhase == InputPhase.BEGAN;   break;
                            case ButtonInputTouchAction.SWIPEDOWN:  inputComplete = input.swipePhase == SwipePhase.SWIPEDOWN;  break;
                            case ButtonInputTouchAction.SWIPEUP:    inputComplete = input.swipePhase == SwipePhase.SWIPEUP; break;
                            case ButtonInputTouchAction.SWIPELEFT:  inputComplete = input.swipePhase == SwipePhase.SWIPELEFT; break;
                            case ButtonInputTouchAction.SWIPERIGHT: inputComplete = input.swipePhase == SwipePhase.SWIPERIGHT; break;
                        }
                        
                        if (inputComplete)
                        {
                            inputState = ButtonInputState.PRESSED;
                            _touchIndex = _touchConfiguration.touchIndices[touchArrayIndex];
                            break;
                        }
                    }
                }
            }
            
            if (inputState == ButtonInputState.HELD)
            {
                // HELD is only reached through PRESSED, which always stored a slot, so _touchIndex
                // is a valid index here.
                if (inputs[_touchIndex].inputPhase == InputPhase.ENDED || !ValidateInputPosition(_touchConfiguration.allowedViewportArea, inputs[_touchIndex].position))
                {
                    inputState = ButtonInputState.RELEASED;
                    _touchIndex = -1;
                }
            }
        }
    }
}
