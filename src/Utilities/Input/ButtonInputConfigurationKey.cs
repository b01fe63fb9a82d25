/*
 * Button configuration for one keyboard key on PC; GetInput builds a ButtonInputKey that follows
 * the key's down and up events.
 */
using UnityEngine;

namespace Utilities.Input
{
    [CreateAssetMenuAttribute(menuName="Input/Button/Key")]
    public class ButtonInputConfigurationKey : ButtonInputConfiguration
    {
        [Header("Key Settings")]
        public          KeyCode key     = default(KeyCode);
        
        public override InputPlatform   platform { get { return InputPlatform.PC; } }
        
        public override ButtonInput     GetInput()
        {
            return new ButtonInputKey(this);
        }
    }
}
