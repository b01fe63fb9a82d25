/*
 * Pools copies made by Object.Instantiate from one prefab; the prefab stays readable, so callers
 * can tell which prefab a pooled copy came from.
 */
using UnityEngine;

namespace Utilities.Recycling
{
    /// <summary>
    /// Recycler of copies of one prefab.
    /// </summary>
    public class MonoBehaviourRecycler<T> : Recycler<T> where T : MonoBehaviour, IRecycleable<T>
    {
        public T prefab { get; protected set; }

        public MonoBehaviourRecycler(T prefab)
        {
            this.prefab = prefab;
        }

        protected override T CreateObject()
        {
            return Object.Instantiate(prefab);
        }
    }
}
