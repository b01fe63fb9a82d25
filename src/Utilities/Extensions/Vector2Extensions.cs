/*
 * Small Vector2 helpers: tolerance-based comparisons, a clockwise perpendicular and a length
 * clamp.
 */
using UnityEngine;

namespace Utilities.Extensions
{
    public static class Vector2Extensions
    {
        /// <summary>
        /// Each component goes through Mathf.Approximately, so tiny float differences count as
        /// equal.
        /// </summary>
        public static bool Approximately(this Vector2 a, Vector2 b)
        {
            return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y);
        }

        public static bool IsNearlyZero(this Vector2 value)
        {
            return Mathf.Approximately(value.x, 0f) && Mathf.Approximately(value.y, 0f);
        }

        /// <summary>
        /// The clockwise perpendicular: (1, 0) gives (0, -1).
        /// </summary>
        public static Vector2 Perpendicular(this Vector2 value)
        {
            return new Vector2(value.y, -value.x);
        }

        public static Vector2 ClampMagnitude(this Vector2 value, float maxLength)
        {
            float sqrMagnitude = value.sqrMagnitude;
            // Comparing squared lengths skips the square root when the vector is already short
            // enough.
            if (sqrMagnitude > maxLength * maxLength)
            {
                // Rescales to exactly maxLength while keeping direction; for example (3, 4) with
                // maxLength 2 has length 5 and becomes (1.2, 1.6).
                return value * (maxLength / Mathf.Sqrt(sqrMagnitude));
            }
            return value;
        }
    }
}
