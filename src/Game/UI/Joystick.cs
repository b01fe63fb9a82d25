using Utilities.Input;
using Utilities.Extensions;

namespace Game.UI
{
    /// <summary>
    /// Configures a RectTransform to represent a joystick.
    /// </summary>
    [UnityEngine.RequireComponent(typeof(UnityEngine.RectTransform))]
    public class Joystick : UnityEngine.MonoBehaviour
    {
        /// <summary>Indicates where the joystick's axis is.</summary>
        public UnityEngine.RectTransform joystickCenter;
        /// <summary>UI elements that scale to the size of the joystick.</summary>
        public UnityEngine.RectTransform[] scaledElements;

        /// <summary>RectTransform of this joystick.</summary>
        protected UnityEngine.RectTransform _rectTransform;
        /// <summary>Original size of this joystick rect. Used to calculate scale.</summary>
        protected UnityEngine.Vector2 _originalSize;

        /// <summary>Gets references to components.</summary>
        protected void Awake()
        {
            _rectTransform = GetComponent<UnityEngine.RectTransform>();
            // Taken from the authored size in Awake and used as the reference for a scale of 1.
            _originalSize = _rectTransform.sizeDelta;
        }

        /// <summary>
        /// Update the joystick to match its input. The joystick's position and size are represented in world space,
        /// so we need to match it to the strange coordinate space of the UI system.
        /// </summary>
        public void UpdateJoystick(UnityEngine.RectTransform parent, JoystickInput input)
        {
            // The input centre and radius come in screen pixels. Dividing by the screen size
            // normalizes them to 0..1 within the parent.
            var diameter = input.radius * 2.0f;
            _rectTransform.localPosition = parent.NormalizedToLocalPosition(new UnityEngine.Vector2(input.center.x / UnityEngine.Screen.width, input.center.y / UnityEngine.Screen.height));
            var scale = parent.NormalizedToLocalScale(new UnityEngine.Vector2(diameter / UnityEngine.Screen.width, diameter / UnityEngine.Screen.height));
            _rectTransform.sizeDelta = scale;

            // Scale uniformly
            var uniformScale = new UnityEngine.Vector3(scale.x / _originalSize.x, scale.y / _originalSize.y, 1.0f);
            var scaledElementsLength = scaledElements.Length;
            for (int s = 0; s < scaledElementsLength;s++)
            {
                // Writing is skipped when the scale already matches, so no needless transform
                // change is made every frame.
                if (!UnityEngine.Mathf.Approximately(uniformScale.x, scaledElements[s].localScale.x) ||
                    !UnityEngine.Mathf.Approximately(uniformScale.y, scaledElements[s].localScale.y))
                {
                    scaledElements[s].localScale = uniformScale;
                }
            }

            // Update joystick position relative to bonds
            joystickCenter.localPosition = _rectTransform.NormalizedToLocalPosition(new UnityEngine.Vector2(0.5f, 0.5f) + input.axis * 0.5f);
        }
    }
}
