/*
 * Mouse axis configuration for the PC platform; each GetInput call builds a new AxisInputMouse
 * bound to this asset.
 */
using UnityEngine;

namespace Utilities.Input
{
    [CreateAssetMenu(menuName="Input/Axis/Mouse")]
    public class AxisInputConfigurationMouse : AxisInputConfiguration
    {
        public override InputPlatform   platform { get { return InputPlatform.PC; } }
        
        public override AxisInput       GetInput()
        {
            return new AxisInputMouse(this);
        }
    }
}
