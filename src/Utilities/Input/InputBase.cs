/*
 * Common base for axis, button and joystick readers: Update takes the per-frame touch array, and
 * two helpers check whether a screen position lies in a normalized viewport rectangle and whether
 * a pointer is free of UI.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utilities.Input
{
    public abstract class InputBase
    {
        public abstract void Update(TouchInput[] inputs);
        
        /// <summary>
        /// Divides by the screen size to get viewport coordinates: on 1920x1080 the point (960,
        /// 270) becomes (0.5, 0.25).
        /// </summary>
        protected bool ValidateInputPosition(Rect viewportRect, Vector2 screenPosition)
        {
            return viewportRect.Contains(new Vector2(screenPosition.x / Screen.width, screenPosition.y / Screen.height));
        }
        
        /// <summary>
        /// Passes when no EventSystem exists; otherwise no UI object may be selected and the
        /// pointer with this id may not be over a UI object.
        /// </summary>
        protected bool ValidateInputIndex(int inputIndex)
        {
            return EventSystem.current == null ||
                   (EventSystem.current.currentSelectedGameObject == null && !EventSystem.current.IsPointerOverGameObject(inputIndex));
        }
    }
}
