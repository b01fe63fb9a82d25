/*
 * A serialized slot for one state tween that forwards Tween and Snap when a tween is assigned.
 */
using System;
using UnityEngine;

namespace UIDesigner
{
    [Serializable]
    public class StateTweenReference
    {
        [SerializeField]
        protected StateTween _value;

        public StateTween value
        {
            get
            {
                return _value;
            }
        }

        public void Tween(Action callback)
        {
            // When empty, nothing runs and the callback is never called, so a collection waiting
            // on it does not finish.
            if (_value != null)
            {
                _value.Tween(callback);
            }
        }

        public void Snap()
        {
            if (_value != null)
            {
                _value.Snap();
            }
        }
    }
}
