/*
 * Asset grouping all axis, button and joystick configurations; LoadDefaultConfiguration fetches
 * the shared one by name.
 */
using UnityEngine;

namespace Utilities.Input
{
    public class InputConfiguration : ScriptableObject
    {
        public const    string                      defaultInputConfigurationName = "DefaultInputConfiguration";
        
        public          AxisInputConfiguration[]    axes;
        public          ButtonInputConfiguration[]  buttons;
        public          JoystickInputConfiguration[] joysticks;
        
        /// <summary>
        /// Resources.Load returns null when no InputConfiguration with this name exists in a
        /// Resources folder.
        /// </summary>
        public static InputConfiguration LoadDefaultConfiguration()
        {
            return Resources.Load<InputConfiguration>(defaultInputConfigurationName);
        }
    }
}
