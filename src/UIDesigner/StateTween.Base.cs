/*
 * Non-generic base for state tweens, letting collections hold mixed tween kinds and start or snap
 * them uniformly.
 */
using System;
using UnityEngine;

namespace UIDesigner
{
    public abstract class StateTween : MonoBehaviour
    {
        [SerializeField]
        private string _referenceName;

        /// <summary>
        /// The callback goes to the tween so it can report when it ends.
        /// </summary>
        public abstract void Tween(Action callback);
        public abstract void Snap();

        public string referenceName
        {
            get
            {
                return _referenceName;
            }
        }
    }
}
