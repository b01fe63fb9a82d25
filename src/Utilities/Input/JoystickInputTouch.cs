/*
 * Touch-driven joystick. Each Update feeds the position of the first listed touch slot that is
 * active and inside the allowed area to UpdateVirtualJoystick. Sizes are in inches converted with
 * Screen.dpi, and the default center sits in a chosen screen corner.
 */
using UnityEngine;

namespace Utilities.Input
{
    public class JoystickInputTouch : JoystickInput
    {
        protected           JoystickInputConfigurationTouch _touchConfiguration;
    
        protected override  JoystickInputConfiguration      _configuration { get { return _touchConfiguration; } }
        
        public    override  Vector2                         defaultCenter
        {
            get
			{
				// joystickRadius 0.5 and offset 0.25 at 320 dpi give 240 pixels: BottomLeft is
				// (240, 240), TopRight on 1080x1920 is (840, 1680).
				float defaultCenterOffset = (_touchConfiguration.joystickRadius + _touchConfiguration.defaultCenterOffset) * Screen.dpi;
				switch (_touchConfiguration.defaultCenterAnchor)
				{
					case JoystickInputConfigurationTouch.DefaultCenterAnchor.TopLeft:		return new Vector2(defaultCenterOffset, Screen.height - defaultCenterOffset);
					case JoystickInputConfigurationTouch.DefaultCenterAnchor.TopRight:		return new Vector2(Screen.width - defaultCenterOffset, Screen.height - defaultCenterOffset);
					case JoystickInputConfigurationTouch.DefaultCenterAnchor.BottomLeft:     return new Vector2(defaultCenterOffset, defaultCenterOffset);
					// Covers BottomRight.
					default:	return new Vector2(Screen.width - defaultCenterOffset, defaultCenterOffset);
				}
			}
        }
        
        public    override  float                       radius
        {
            // Screen.dpi is 0 when Unity cannot determine it, which makes the radius 0.
            get { return _touchConfiguration.joystickRadius * Screen.dpi; }
        }

        public JoystickInputTouch(JoystickInputConfigurationTouch configuration)
        {
            _touchConfiguration = configuration;

            Initialize();
        }

        public override void Update(TouchInput[] inputs)
        {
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
            
            bool touchInput = inputIndex >= 0;
            
            // input still holds last frame's value here, so a touch that just appeared takes the
            // new-drag centering in UpdateVirtualJoystick.
            if (touchInput)
            {
                UpdateVirtualJoystick(inputs[inputIndex].position);
            }
            else if (input)
            {
    			// Release rules run only on the first frame without a touch, because input becomes
    			// false below.
    			switch (_configuration.axisType)
            	{
            		case AxisType.ResetOnRelease:
            		{
            			_axis = Vector2.zero;
            			break;
            		}               
                }
            
 			    switch (_configuration.centerType)
            	{
            		case CenterType.FixedOnInputRevert:
            		case CenterType.MobileRevert:
            		{
        				_center = defaultCenter;
                        break;                
                    }
            	}
            }

            input = touchInput;
        }
    }
}
