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
    }
}
