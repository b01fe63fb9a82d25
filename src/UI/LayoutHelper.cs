/*
 * Instantiates a prefab a given number of times and places the copies in a row or a column inside
 * a parent RectTransform. Each cell spans the parent's full height (row) or full width (column).
 * Its length along the layout axis is the parent's length divided by the count, capped at the
 * prefab's own size. The first position is derived from the parent and prefab pivots so the group
 * sits evenly around the parent pivot. With a count of 0 the loop never runs and an empty array is
 * returned.
 */
using UnityEngine;

namespace UI
{
    public static class LayoutHelper
    {
        /// <summary>
        /// Places elements left to right and returns the new components in placement order.
        /// </summary>
        public static T[] LayoutElementsInParentHorizontal<T>(T elementPrefab, RectTransform parent, int elementCount, bool useAnchoredPosition=false) where T : MonoBehaviour
        {
            Vector2 parentPivot = parent.pivot;
            Rect parentRect = parent.rect;

            RectTransform childPrefabTransform = elementPrefab.GetComponent<RectTransform>();
            Vector2 prefabSizeDelta = childPrefabTransform.sizeDelta;
            Vector2 prefabPivot = childPrefabTransform.pivot;

            //Calculate Grid specific values
            Vector2 cellSize = new Vector2(Mathf.Min(parentRect.width / elementCount, prefabSizeDelta.x), parentRect.height);
            Vector2 positionDelta = prefabPivot - parentPivot;
            // With centre pivots on both, a 300-wide parent and 3 cells of 100, the first x is -(0
            // + 0.5*300 - 0.5*100) = -100, so the cells sit at -100, 0 and 100.
            Vector2 firstElementPosition = new Vector2(-(positionDelta.x * parentRect.width + (1 - prefabPivot.x) * elementCount * cellSize.x - (1 - prefabPivot.x) * cellSize.x), positionDelta.y * parentRect.height);
            
            T[] elements = new T[elementCount];
            for (int e = 0; e < elements.Length; e++)
            {
                T newElement = GameObject.Instantiate(elementPrefab);
                Vector2 elementPosition = new Vector2(firstElementPosition.x + cellSize.x * e, firstElementPosition.y);

                RectTransform newElementTransform = newElement.GetComponent<RectTransform>();
                // SetParent keeps the world position by default; the position, scale and size set
                // next override it.
                newElementTransform.SetParent(parent);
                if (useAnchoredPosition)
                {
                    // anchoredPosition3D is measured from the anchors and localPosition from the
                    // parent pivot; the flag chooses which frame receives the computed offsets.
                    newElementTransform.anchoredPosition3D = elementPosition;
                }
                else
                {
                    newElementTransform.localPosition = elementPosition;
                }
                newElementTransform.localScale = Vector3.one;
                newElementTransform.sizeDelta = cellSize;

                elements[e] = newElement;
            }

            return elements;
        }

        public static T[] LayoutElementsInParentVertical<T>(T elementPrefab, RectTransform parent, int elementCount, bool useAnchoredPosition = false) where T : MonoBehaviour
        {
            Vector2 parentPivot = parent.pivot;
            Rect parentRect = parent.rect;

            RectTransform childPrefabTransform = elementPrefab.GetComponent<RectTransform>();
            Vector2 prefabSizeDelta = childPrefabTransform.sizeDelta;
            Vector2 prefabPivot = childPrefabTransform.pivot;

            //Calculate Grid specific values
            Vector2 cellSize = new Vector2(parentRect.width, Mathf.Min(parentRect.height / elementCount, prefabSizeDelta.y));
            Vector2 positionDelta = prefabPivot - parentPivot;
            // Mirrors the row case along y, placed top to bottom: with centre pivots and 3 cells
            // of 100, the first y is 0 + 0.5*300 - 0.5*100 = 100, giving 100, 0 and -100.
            Vector2 firstElementPosition = new Vector2(positionDelta.x * parentRect.width, positionDelta.y * parentRect.height + (1 - prefabPivot.y) * elementCount * cellSize.y - (1 - prefabPivot.y) * cellSize.y);

            T[] elements = new T[elementCount];
            for (int e = 0; e < elements.Length; e++)
            {
                T newElement = GameObject.Instantiate(elementPrefab);
                Vector2 elementPosition = new Vector2(firstElementPosition.x, firstElementPosition.y - cellSize.y * e);

                RectTransform newElementTransform = newElement.GetComponent<RectTransform>();
                newElementTransform.SetParent(parent);
                if (useAnchoredPosition)
                {
                    newElementTransform.anchoredPosition3D = elementPosition;
                }
                else
                {
                    newElementTransform.localPosition = elementPosition;
                }
                newElementTransform.localScale = Vector3.one;
                newElementTransform.sizeDelta = cellSize;

                elements[e] = newElement;
            }

            return elements;
        }
    }
}
