/*
 * A generic list view inside a ScrollRect that shows one pooled element per item and stacks the
 * elements along the scroll axis. Elements come from a recycler built in Awake from the prefab's
 * ScrollListElement component. Refresh first grows or shrinks the active set to the target count.
 * It then gives each accepted item's index to the next active element in order. Finally it lays
 * the elements end to end and resizes the content area to fit. Setting items to a different list
 * refreshes at once, and setting null returns every element to the recycler.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Utilities.Recycling;

namespace UI
{
    public class ScrollList<T> : MonoBehaviour
    {
        public GameObject listElementPrefab;

        protected MonoBehaviourRecycler<ScrollListElement<T>> _listElementRecycler;
        protected List<T> _items;
        protected ScrollRect _scrollRect;
        protected RectTransform _scrollArea;
        protected RectTransform _rectTransform;

        public List<T> items {
            get => _items;
            set 
            {
                // Assigning the same list instance does nothing, so after changing a list's
                // contents in place, Refresh must be called directly.
                if (_items == value)
                {
                    return;
                }
                _items = value;

                //Immediate refresh
                if (_items != null)
                {
                    // Before Awake, Refresh returns early because the recycler does not exist yet;
                    // Awake then refreshes the stored items.
                    Refresh();
                }
                else
                {
                    while (_listElementRecycler.activeObjects > 0)
                    {
                        DestroyElement(_listElementRecycler.lastActiveObject);
                    }
                }
            }
        }

        protected virtual void Awake()
        {
            // The prefab must carry a ScrollListElement<T> component, and this object needs a
            // ScrollRect with a content RectTransform.
            _listElementRecycler = new MonoBehaviourRecycler<ScrollListElement<T>>(listElementPrefab.GetComponent<ScrollListElement<T>>());
            _scrollRect = GetComponent<ScrollRect>();
            _scrollArea = _scrollRect.content;
            _rectTransform = GetComponent<RectTransform>();

            if (_items != null)
            {
                Refresh();
            }
        }

        public virtual void Refresh()
        {
            if (_listElementRecycler == null)
            {
                return;
            }
            if (_items == null)
            {
                return;
            }

            //Create and destroy elements as necessary
            int targetElementCount = GetTargetElementCount();
            while (_listElementRecycler.activeObjects < targetElementCount)
            {
                CreateElement();
            }
            while (_listElementRecycler.activeObjects > targetElementCount)
            {
                DestroyElement(_listElementRecycler.lastActiveObject);
            }

            //Update all elements
            LinkedListNode<ScrollListElement<T>> nextElementNode = _listElementRecycler.firstActiveNode;
            // Each item accepted by ShouldCreateEntryForElement takes the next active node.
            // GetTargetElementCount must therefore equal the number of accepted items, and an
            // element keeps the item's index in _items, not its position among shown items.
            for (int i = 0; i < _items.Count; i++)
            {
                if (!ShouldCreateEntryForElement(_items[i]))
                {
                    continue;
                }

                nextElementNode.Value.Refresh(i);
                nextElementNode = nextElementNode.Next;
            }

            //Update the element positions
            UpdateElementPositions();
        }

        public virtual void UpdateElementPositions()
        {
            // The ScrollRect's vertical flag picks the axis; a ScrollRect that scrolls both ways
            // is laid out vertically.
            bool vertical = _scrollRect.vertical;

            //Calculate total height
            Vector2 currentPosition = Vector2.zero;
            LinkedListNode<ScrollListElement<T>> currentElement;
            for (currentElement = _listElementRecycler.firstActiveNode; currentElement != null; currentElement = currentElement.Next)
            {
                Rect rect = currentElement.Value.transform.rect;
                // Sizes are scaled by each element's local scale, so a scaled element takes up its
                // visible size.
                rect.width *= currentElement.Value.transform.localScale.x;
                rect.height *= currentElement.Value.transform.localScale.y;

                Vector2 elementSize;
                if (vertical)
                {
                    // Vertical stacking goes downward, hence the negative y. Each element is
                    // centred in its slot: with heights 40 and 60, the centres land at -20 and -70
                    // and the running total ends at -100.
                    elementSize = new Vector2(0, -rect.size.y);
                }
                else
                {
                    elementSize = new Vector2(rect.size.x, 0);
                }

                currentElement.Value.transform.anchoredPosition = currentPosition + elementSize * 0.5f;

                currentPosition += elementSize;
            }
            Vector2 scrollAreaSize = _scrollArea.sizeDelta;
            if (vertical)
            {
                // The content length is the absolute total, e.g. 100 in the example above; the
                // other axis keeps its size.
                scrollAreaSize.y = Mathf.Abs(currentPosition.y);
            }
            else
            {
                scrollAreaSize.x = Mathf.Abs(currentPosition.x);
            }
            _scrollArea.sizeDelta = scrollAreaSize;
        }

        protected virtual void CreateElement()
        {
            ScrollListElement<T> newElement = _listElementRecycler.ActivateObject();
            newElement.Initialize(this);
            
            // Passing false keeps the element's local position, rotation and scale rather than its
            // world values when it is reparented.
            newElement.transform.SetParent(_scrollArea, false);
        }
        protected virtual void DestroyElement(ScrollListElement<T> element)
        {
            _listElementRecycler.DeactivateObject(element);
        }

        /// <summary>
        /// Defaults to one element per item; override this together with
        /// ShouldCreateEntryForElement so the counts match.
        /// </summary>
        protected virtual int GetTargetElementCount()
        {
            return _items.Count;
        }

        protected virtual bool ShouldCreateEntryForElement(T element)
        {
            return true;
        }
    }
}
