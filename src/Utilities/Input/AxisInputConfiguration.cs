/*
 * Base asset for an axis input source: it holds the reading type and the normalized viewport
 * rectangle where input counts, and GetInput builds the matching runtime AxisInput.
 */
using UnityEngine;

namespace Utilities.Input
{
    public abstract class AxisInputConfiguration : ScriptableObject
    {
        [Header("General Settings")]
        public          AxisInputType   type                    = default(AxisInputType);

        public abstract InputPlatform   platform { get; }
        
        public          Rect            allowedViewportArea     = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

        public abstract AxisInput       GetInput();
    }
}
