/*
 * Shared virtual-joystick math. Subclasses supply the configuration, a default center and a radius
 * in pixels, call Initialize in their constructor, and pass a screen position to
 * UpdateVirtualJoystick each frame. axis is the offset from center divided by radius, clamped to
 * length 1. center moves according to the configured CenterType, while subclasses set input
 * themselves.
 */
using UnityEngine;
using Utilities.Extensions;

namespace Utilities.Input
{
    // Data structure to hold processed joystick data
    public abstract class JoystickInput : InputBase
    {
        protected   Vector2                             _axis = Vector2.zero;
        protected   Vector2                             _center = Vector2.zero;
        
        protected abstract JoystickInputConfiguration   _configuration { get; }
        public    abstract Vector2                      defaultCenter { get; }
        public    abstract float                        radius { get; }

        public      bool                                input { get; protected set; }
        public      Vector2                             axis { get { return _axis; } }
        public      Vector2                             center { get { return _center; } }

        /// <summary>
        /// Must run after the subclass has stored its configuration, because defaultCenter reads
        /// it.
        /// </summary>
        protected void Initialize()
        {
            _center = defaultCenter;
        }
        
        protected void UpdateVirtualJoystick(Vector2 position)
        {
            float radius = this.radius;
	        // While input is false the position starts a new drag. Fixed moves the center under
	        // it. Other types place the center so the previous axis is kept: axis (0.5, 0) with
	        // radius 100 puts the center 50 pixels to the left.
	        if (!input)
	        {
	            switch (_configuration.centerType)
		        {
	                case CenterType.Fixed:
	                {
                        _center = position;
	                    break;
	                }
	                
	                default:
	                {
                        _center = position - _axis * radius;
                        break;
                    }
	            }
	        }
	        
	        // A radius of 0 gives a zero axis.
	        Vector2 axis = radius > 0f ? (position - _center) / radius : Vector2.zero;
	        
        	_axis = axis;

            float axisMag = _axis.magnitude;
            // Beyond the radius the axis is normalized, and Mobile types drag the center along:
            // 150 pixels right with radius 100 gives axis (1, 0) and moves the center 50 pixels
            // toward the position.
            if (axisMag > 1.0f)
            {
    	        _axis /= axisMag;
    	        
 	            switch (_configuration.centerType)
    	        {
                    case CenterType.Mobile:
                    case CenterType.MobileRevert:
                    {
        				_center = position - _axis * radius;
        				break;
                    }

                    default:
                        break;
                }
            }
        }
    }
}
