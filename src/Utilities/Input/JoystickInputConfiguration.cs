/*
 * Base asset for joystick sources: it holds center and axis behaviour and the radius, and GetInput
 * builds the runtime JoystickInput.
 */
using UnityEngine;

namespace Utilities.Input
{
    public abstract class JoystickInputConfiguration : ScriptableObject
    {
        [Header("General Joystick Settings")]
        public          CenterType      centerType          = default(CenterType);
        public          AxisType        axisType            = default(AxisType);
        
        /// <summary>
        /// Scaled by the subclass: by screen scale for axis and mouse joysticks, by Screen.dpi for
        /// touch, making it inches there.
        /// </summary>
        public          float           joystickRadius;
        
        public abstract InputPlatform   platform            { get; }
        
        public abstract JoystickInput   GetInput();
    }
}
