using UnityEngine;

namespace Utilities.Input
{
    // Data structure to hold processed axis data
    public abstract class AxisInput : InputBase
    {
        /// <summary>
        /// True only on frames where a valid reading was taken.
        /// </summary>
        public              bool                input                { get; protected set; }
        /// <summary>
        /// Holds the last value while input is false; it is not cleared.
        /// </summary>
        public              Vector2             axis                 { get; protected set; }
    }
}
