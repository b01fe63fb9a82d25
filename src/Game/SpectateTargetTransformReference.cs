/*
 * Holds a Transform and invokes onTransformChanged only when a different one is assigned, so
 * reassigning the same Transform notifies no one.
 */
using System;
using UnityEngine;

namespace Game
{
    public class SpectateTargetTransformReference
    {
        public Action onTransformChanged;

        protected Transform _transform;

        public Transform transform
        {
            get
            {
                return _transform;
            }
            set
            {
                if (_transform == value)
                    return;

                _transform = value;

                // The null check skips the call when no listener has subscribed.
                if (onTransformChanged != null)
                    onTransformChanged();
            }
        }
    }
}
