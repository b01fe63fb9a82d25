/*
 * Ties pooling to the GameObject's active state, so added and deactivated objects are hidden and
 * activated ones are shown. The non-generic RecycleableMonoBehaviour closes the self-referencing
 * type parameter for components that need no subclass type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utilities.Recycling
{
    /// <summary>
    /// Pooled component whose GameObject is active only while the object is.
    /// </summary>
    public class RecycleableMonoBehaviour<T> : MonoBehaviour, IRecycleable<T> where T : RecycleableMonoBehaviour<T>
    {
        public LinkedListNode<T> node { get; set; }
        public Recycler<T> recycler { get; set; }

        public virtual void OnAdd()
        {
            // New copies start hidden until their first activation.
            gameObject.SetActive(false);
        }

        public virtual void OnActivate()
        {
            gameObject.SetActive(true);
        }

        public virtual void OnDeactivate()
        {
            gameObject.SetActive(false);
        }
    }

    public class RecycleableMonoBehaviour : RecycleableMonoBehaviour<RecycleableMonoBehaviour>
    {
    }
}
