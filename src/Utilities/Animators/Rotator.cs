/*
 * Spins the attached object continuously about world axes, caching its transform in Awake and
 * rotating it every frame.
 */
using UnityEngine;

namespace Utilities.Animators
{
    public class Rotator : MonoBehaviour
    {
        public Vector3 rotationSpeed;

        private Transform _transform;
        
        protected void Awake()
        {
            _transform = transform;
        }

        protected void Update()
        {
            // Scaling by deltaTime makes rotationSpeed mean degrees per second, so the speed does
            // not change with frame rate.
            _transform.Rotate(rotationSpeed * Time.deltaTime, Space.World);
        }
    }
}
