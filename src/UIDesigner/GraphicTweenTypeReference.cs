/*
 * Holds the Graphic on this object for tweens that act on it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIDesigner
{
    public class GraphicTweenTypeReference : StateTweenTypeReference
    {
        public Graphic graphic { get; private set; }

        protected void Awake()
        {
            // Found once in Awake; null when the object has no Graphic.
            graphic = GetComponent<Graphic>();
        }
    }
}
