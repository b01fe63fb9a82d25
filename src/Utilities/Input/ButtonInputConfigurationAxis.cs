/*
 * Button configuration for a named input axis on PC; GetInput builds a ButtonInputAxis.
 */
using UnityEngine;

namespace Utilities.Input
{
    [CreateAssetMenu(menuName="Input/Button/Axis")]
    public class ButtonInputConfigurationAxis : ButtonInputConfiguration
    {
        [Header("Axis Settings")]
        public          string  axis;
        /// <summary>
        /// Compared with Input.GetAxis: at or above counts as down, below as up.
        /// </summary>
        public          float   minimumValue        = 0.0f;
        
        public override InputPlatform   platform    { get { return InputPlatform.PC; } }
        
        public override ButtonInput     GetInput() 
        {
            return new ButtonInputAxis(this);
        }
    }
}
