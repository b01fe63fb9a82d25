using UnityEngine;

namespace Utilities.Extensions
{
    public static class RectTransformExtensions
    {
        /// <summary>
        /// A point given as a fraction of the rect (0..1 each way) in the transform's local space,
        /// measured from its pivot.
        /// </summary>
        public static Vector2 NormalizedToLocalPosition(this RectTransform transform, Vector2 normalizedPosition)
        {
            Rect rect = transform.rect;
            return new Vector2((normalizedPosition.x - transform.pivot.x) * rect.width, (normalizedPosition.y - transform.pivot.y) * rect.height);
        }

        /// <summary>
        /// A size given as a fraction of the rect in local units.
        /// </summary>
        public static Vector2 NormalizedToLocalScale(this RectTransform transform, Vector2 normalizedScale)
        {
            Rect rect = transform.rect;
            return new Vector2(normalizedScale.x * rect.width, normalizedScale.y * rect.height);
        }

        public static Vector2 WorldToCanvasPosition(this RectTransform transform, Camera camera, Vector3 worldPosition)
        {
            return transform.NormalizedToLocalPosition(camera.WorldToViewportPoint(worldPosition));
        }
    }
}
