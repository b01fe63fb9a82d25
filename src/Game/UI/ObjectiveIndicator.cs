using Utilities.Extensions;
using Utilities.Recycling;

namespace Game.UI
{
    /// <summary>
    /// Controller manages a single arrow pointing to an objective, coming from the outside of the screen.
    /// </summary>
    public class ObjectiveIndicator<T, U> : RecycleableMonoBehaviour<T> where T : ObjectiveIndicator<T, U> where U : Game.ObjectiveIndicator<U>
    {
        /// <summary>Name of the objective to display.</summary>
        public TMPro.TextMeshProUGUI nameText;
        /// <summary>Arrow pointing in the direction of the objective.</summary>
        public UnityEngine.UI.Image arrow;
        /// <summary>Bounds to check for intersection in bounds of <see cref="nameText"/>. Assumes the gameObject starts centered on origin.</summary>
        public UnityEngine.RectTransform nameBounds;
        /// <summary>Padding between name and <see cref="nameBounds"/> intersection.</summary>
        public float nameBoundsPadding;
        
        /// <summary>Returns cached transform of this game object.</summary>
        public UnityEngine.Transform transform { get; protected set; }
        /// <summary>Arrow transform.</summary>
        protected UnityEngine.Transform _arrowTransform;
        /// <summary>The objective indicator instance that this controller is representing.</summary>
        protected U _indicator;

        protected virtual void Awake()
        {
            transform = GetComponent<UnityEngine.Transform>();
            _arrowTransform = arrow.transform;
        }

        /// <summary>
        /// Update the arrow and name position to point towards the objective.
        /// </summary>
        public virtual void UpdateIndicator(U indicator, Game.TankPlayer player, UnityEngine.Vector2 direction)
        {
            // The name and colour are only refreshed when this pooled view is given a different
            // objective.
            if (_indicator != indicator)
            {
                _indicator = indicator;
                nameText.text = _indicator.displayName;
                arrow.color = _indicator.displayColor;
            }

            // A changed name is still picked up for the same objective.
            if (nameText.text != _indicator.displayName)
            {
                nameText.text = _indicator.displayName;
            }

            // The arrow's right axis is pointed along the screen direction to the objective.
            _arrowTransform.right = direction;

            var nameBoundsRect = nameBounds.rect;
            UnityEngine.Vector2 intersection;
            // The ray is cast from the rect centre along the direction. If there is no hit, the
            // name keeps its last position.
            if (!nameBoundsRect.Raycast(nameBoundsRect.center, direction, out intersection))
            {
                return;
            }
            
            // The name is moved against the direction, past the edge point plus the padding, so it
            // sits inside the screen away from the arrow.
            nameBounds.localPosition = -intersection + -direction * nameBoundsPadding;
        }
    }
}
