/*
 * Moves one spawned particle around the edge of a rectangle in a repeating cycle. In each cycle
 * the particle rests at the start point for effectDelay seconds, then makes one eased lap over
 * effectDuration seconds. Awake spawns the particle as a child, Update works out the cycle phase
 * from Time.time, and GetPositionOnRect turns a fraction of the perimeter into a local position.
 */
using UnityEngine;

namespace Game.UI
{
    public class ButtonParticle : MonoBehaviour
    {
        public Rect buttonArea;
        public Transform particlePrefab;
        public float effectDuration;
        public float effectDelay;

        [Range(0.0f, 1.0f)]
        public float startingPosition;

        public SerializedTweenEasing easing;

        /// <summary>
        /// Created in Awake and parented to this object, so the local positions from
        /// GetPositionOnRect are in this object's space.
        /// </summary>
        protected Transform _particle;

        protected void Awake()
        {
            _particle = Instantiate(particlePrefab);
            _particle.SetParent(transform);
        }

        protected void Update()
        {
            if (_particle == null)
            {
                return;
            }

            var ratio = 1.0f / (effectDuration + effectDelay);

            float t = Time.time * ratio;
            // Takes the fractional part of the cycle and shifts it so the delay comes first. With
            // duration 2 and delay 1 the ratio is 1/3, so t runs from -1/3 to just under 2/3, and
            // the first third of each cycle clamps to 0.
            t = t - Mathf.Floor(t) - effectDelay * ratio;

            if (t < 0.0f)
            {
                t = 0.0f;
            }
            else
            {
                // The easing gets the elapsed fraction and the travel span as a fraction of the
                // cycle, which is 2/3 in the example above.
                t = easing.function(t, effectDuration * ratio);
            }

            _particle.localPosition = GetPositionOnRect(startingPosition + t);
        }

        protected Vector2 GetPositionOnRect(float t)
        {
            // Wraps startingPosition + t into [0,1) and walks clockwise from the top-left corner:
            // along the top edge, down the right edge, leftward along the bottom edge, then up the
            // left edge. For a 100 by 50 rect the perimeter is 300, so t = 0.5 gives 150; after
            // the top edge (100) and the right edge (50) this lands on the bottom-right corner.
            t -= Mathf.Floor(t);
            Vector2 size = buttonArea.size;
            float tX = t * (size.x * 2.0f + size.y * 2.0f);

            if (tX < size.x)
            {
                return new Vector2(Mathf.Lerp(buttonArea.xMin, buttonArea.xMax, tX / size.x), buttonArea.yMax);
            }

            tX -= size.x;

            if (tX < size.y)
            {
                return new Vector2(buttonArea.xMax, Mathf.Lerp(buttonArea.yMax, buttonArea.yMin, tX / size.y));
            }

            tX -= size.y;

            if (tX < size.x)
            {
                return new Vector2(Mathf.Lerp(buttonArea.xMax, buttonArea.xMin, tX / size.x), buttonArea.yMin);
            }

            tX -= size.x;

            return new Vector2(buttonArea.xMin, Mathf.Lerp(buttonArea.yMin, buttonArea.yMax, tX / size.y));
        }

        protected void OnDrawGizmos()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(buttonArea.center, buttonArea.size);
            // Marks the resting start point with a radius-10 sphere, in the same local space as
            // the wire rectangle.
            Gizmos.DrawSphere(GetPositionOnRect(startingPosition), 10.0f);
        }
    }
}
