using UnityEngine;

namespace Utilities.Extensions
{
    public static class RectExtensions
    {
        /// <summary>
        /// The position as a fraction of the rect: its min corner gives (0, 0), its max (1, 1).
        /// </summary>
        public static Vector2 InverseNormalizePosition(this Rect rect, Vector2 position)
        {
            return new Vector2((position.x - rect.xMin) / rect.width, (position.y - rect.yMin) / rect.height);
        }

        /// <summary>
        /// The first point where the ray from origin along direction meets the rect's outline: for an origin
        /// inside, the point where it leaves. False when the ray misses the rect.
        /// </summary>
        public static bool Raycast(this Rect rect, Vector2 origin, Vector2 direction, out Vector2 hit)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? direction.x : direction.y;
                float min = axis == 0 ? rect.xMin : rect.yMin, max = axis == 0 ? rect.xMax : rect.yMax;
                if (Mathf.Approximately(d, 0f))
                {
                    if (o < min || o > max) { hit = origin; return false; }
                    continue;
                }
                float t0 = (min - o) / d, t1 = (max - o) / d;
                tMin = Mathf.Max(tMin, Mathf.Min(t0, t1));
                tMax = Mathf.Min(tMax, Mathf.Max(t0, t1));
            }
            float t = tMin >= 0f ? tMin : tMax;
            hit = origin + direction * t;
            return !float.IsInfinity(t) && tMax >= Mathf.Max(tMin, 0f);
        }
    }
}
