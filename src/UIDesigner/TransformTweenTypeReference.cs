using UnityEngine;

namespace UIDesigner
{
    /// <summary>
    /// Holds this object's Transform for tweens that act on it.
    /// </summary>
    public class TransformTweenTypeReference : StateTweenTypeReference
    {
        public Transform transform { get; private set; }

        protected void Awake()
        {
            // Assigned once in Awake.
            transform = GetComponent<Transform>();
        }
    }
}
