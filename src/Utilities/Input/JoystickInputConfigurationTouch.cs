/*
 * Touch joystick configuration; GetInput builds a JoystickInputTouch placed by corner and sized in
 * inches.
 */
using UnityEngine;

namespace Utilities.Input
{
    [CreateAssetMenu(menuName="Input/Joystick/Touch")]
    public class JoystickInputConfigurationTouch : JoystickInputConfiguration
    {
    	/// <summary>
    	/// Screen corner that the default center is measured from.
    	/// </summary>
    	public enum DefaultCenterAnchor
    	{
    		TopLeft,
    		TopRight,
    		BottomLeft,
    		BottomRight
    	}

        [Space,Header("Mouse Settings")]
        public          int[]                               touchIndices;

        [Space,Header("Default Position Settings")]
        public          DefaultCenterAnchor                 defaultCenterAnchor;
        /// <summary>
        /// Added to joystickRadius and multiplied by Screen.dpi, giving the distance in pixels of
        /// the default center from both edges of the anchor corner.
        /// </summary>
        public          float                               defaultCenterOffset;
        
        [Space,Header("Viewport Area")]
        public          Rect                                allowedViewportArea         = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

        public override InputPlatform                       platform                    { get { return InputPlatform.TOUCH; } }

        public override JoystickInput                       GetInput()
        {
            return new JoystickInputTouch(this);
        }
    }
}
