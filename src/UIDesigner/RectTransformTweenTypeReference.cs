/*
 * Holds the RectTransform on this object for tweens that act on it.
 */
using UnityEngine;

namespace UIDesigner
{
    public class RectTransformTweenTypeReference : StateTweenTypeReference
    {
        public RectTransform rectTransform { get; private set; }

        protected void Awake()
        {
            // Found once in Awake; null on an object with a plain Transform.
            rectTransform = GetComponent<RectTransform>();
        }
    }
}
