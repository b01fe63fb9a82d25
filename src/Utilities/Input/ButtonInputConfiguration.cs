/*
 * Base asset for a button source; it reports its platform and builds a runtime ButtonInput.
 */
using UnityEngine;

namespace Utilities.Input
{
    public abstract class ButtonInputConfiguration : ScriptableObject
    {
        public abstract InputPlatform platform { get; }
        
        public abstract ButtonInput GetInput();
    }
}
