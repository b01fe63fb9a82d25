/*
 * Joystick driven by two named input axes instead of a screen position. Their values become axis
 * directly, clamped to length 1, and center is only reset to the default. defaultCenter and radius
 * scale the configured pixel values by the screen scale.
 */
using UnityEngine;
using Utilities.Extensions;

namespace Utilities.Input
{
    public class JoystickInputAxis : JoystickInput
    {
        protected           JoystickInputConfigurationAxis      _axisConfiguration;
        protected           float                               _screenScale;
        
        protected override  JoystickInputConfiguration          _configuration { get { return _axisConfiguration; } }
        public    override  Vector2                             defaultCenter
        {
            // Screen scale 0.5 with defaultPosition (200, 200) gives (100, 100).
            get { return _axisConfiguration.screenScale.GetScreenScale() * _axisConfiguration.defaultPosition; }
        }
        public    override  float                               radius
        {
            get { return _axisConfiguration.screenScale.GetScreenScale() * _axisConfiguration.joystickRadius; }
        }
        
        public JoystickInputAxis(JoystickInputConfigurationAxis configuration)
        {
            _axisConfiguration = configuration;

            Initialize();
        }
        
        public override void Update(TouchInput[] inputs)
        {
            Vector2 axis = new Vector2(UnityEngine.Input.GetAxis(_axisConfiguration.horizontalInputAxis), UnityEngine.Input.GetAxis(_axisConfiguration.verticalInputAxis));
            
            // Values the IsNearlyZero extension treats as zero count as no input.
            input = !axis.IsNearlyZero();
            if (input)
            {
                _axis = axis;
                float mag = _axis.magnitude;
                // Diagonal (1, 1) has length about 1.414 and becomes about (0.707, 0.707).
                if (mag > 1.0f)
                {
                    _axis /= mag;
                }
            }
            else
            {
                // These release rules run on every idle Update. ResetOnRelease zeroes the axis
                // while other axis types keep the last value, and FixedOnInputRevert and
                // MobileRevert restore the default center.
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
        }
    }
}
