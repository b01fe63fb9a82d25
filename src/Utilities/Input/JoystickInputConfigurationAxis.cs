/*
 * Joystick configuration read from two named input axes on PC; GetInput builds a
 * JoystickInputAxis.
 */
using UnityEngine;

namespace Utilities.Input
{
    [CreateAssetMenu(menuName="Input/Joystick/Axis")]
    public class JoystickInputConfigurationAxis : JoystickInputConfiguration
    {
        [Space,Header("Axis Settings")]
        public          string                      horizontalInputAxis;
        public          string                      verticalInputAxis;
        
        [Space,Header("Default Position Settings")]
        public          Vector2                     defaultPosition;
        
        [Space,Header("Scale Settings")]
        public          JoystickScreenScale         screenScale;
        
        public override InputPlatform               platform                { get { return InputPlatform.PC; } }
        
        public override JoystickInput               GetInput() 
        {
            return new JoystickInputAxis(this);
        }
    }
}
