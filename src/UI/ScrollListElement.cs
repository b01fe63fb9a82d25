/*
 * Base for a pooled row of a ScrollList. The list calls Initialize when the row is taken from the
 * pool and Refresh with the item's index, and item reads that entry from the list's current items.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Utilities.Recycling;

namespace UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollListElement<T> : RecycleableMonoBehaviour<ScrollListElement<T>>
    {
        protected ScrollList<T> _list;
        protected int _index;

        public T item => _list.items[_index];
        /// <summary>
        /// Hides Component.transform with the RectTransform cached in Awake, so code holding this
        /// type gets the RectTransform directly.
        /// </summary>
        public RectTransform transform { get; protected set; }

        protected virtual void Awake()
        {
            transform = GetComponent<RectTransform>();
        }

        public virtual void Initialize(ScrollList<T> parent)
        {
            _list = parent;
        }
        public virtual void Refresh(int listIndex)
        {
            _index = listIndex;
        }
    }
}
