/*
 * Mouse joystick configuration on PC; GetInput builds a JoystickInputMouse.
 */
using UnityEngine;

namespace Utilities.Input
{
    [CreateAssetMenu(menuName="Input/Joystick/Mouse")]
    public class JoystickInputConfigurationMouse : JoystickInputConfiguration
    {
        [Space,Header("Mouse Settings")]
        public          int[]                       mouseIndices;
        public          string                      mouseXAxis;
        public          string                      mouseYAxis;
        /// <summary>
        /// With a locked cursor, axis deltas are multiplied by the PlayerPrefs float stored under
        /// mouseSensitivityPlayerPreference, or by this value when none is stored.
        /// </summary>
        public          float                       defaultMouseSensitivity = 10.0f;
        public          string                      mouseSensitivityPlayerPreference = "MouseSensitivity";
        
        [Space,Header("Default Position Settings")]
        public          Vector2                     defaultPosition;
        
        [Space,Header("Scale Settings")]
        public          JoystickScreenScale         screenScale;
        
        public override InputPlatform               platform                { get { return InputPlatform.PC; } }
        
        public override JoystickInput               GetInput()
        {
            return new JoystickInputMouse(this);
        }
    }
}
