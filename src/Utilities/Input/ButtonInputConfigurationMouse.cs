/*
 * Button configuration for one mouse button, limited to a viewport area; GetInput builds a
 * ButtonInputMouse.
 */
using UnityEngine;

namespace Utilities.Input
{
    [CreateAssetMenu(menuName="Input/Button/Mouse")]
    public class ButtonInputConfigurationMouse : ButtonInputConfiguration
    {
        [Header("Mouse Settings")]
        public          int                 mouseIndex              = -1;
        
        /// <summary>
        /// Normalized viewport rectangle: a press only starts inside it, and a held press is
        /// released once the cursor leaves it.
        /// </summary>
        public          Rect                allowedViewportArea     = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        
        public override InputPlatform       platform                { get { return InputPlatform.PC; } }
        
        public override ButtonInput         GetInput()
        {
            return new ButtonInputMouse(this);
        }
    }
}
