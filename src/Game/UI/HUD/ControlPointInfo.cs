/*
 * Places one screen label over a control point and shows its resources as "current/max".
 * ControlPointInfoManager creates it, calls Initialize once, and then calls UpdateControlPoint
 * every LateUpdate with the camera and canvas.
 */
using TMPro;
using UnityEngine;
using Utilities.Extensions;

namespace Game.UI.HUD
{
    public class ControlPointInfo : MonoBehaviour
    {
        public TextMeshProUGUI resourcesText;

        /// <summary>
        /// Hides the inherited transform with a value cached in Awake, so per-frame positioning
        /// skips the component lookup.
        /// </summary>
        public Transform transform { get; protected set; }

        protected ControlPoint _controlPoint;
        protected Vector3 _controlPointPosition;
        protected int _shownResources;

        protected void Awake()
        {
            transform = GetComponent<Transform>();
        }

        public void Initialize(ControlPoint controlPoint)
        {
            _controlPoint = controlPoint;
            // Only the position at initialization is stored, so a control point that moves later
            // is not followed.
            _controlPointPosition = controlPoint.transform.position;
        }

        /// <summary>
        /// The label's active state follows the control point's. While active, the world position
        /// goes through viewport coordinates, which run from 0 to 1 across the camera view, into
        /// the canvas's local space.
        /// </summary>
        public void UpdateControlPoint(Camera camera, RectTransform canvasTransform)
        {
            if (_controlPoint.gameObject.activeSelf != gameObject.activeSelf)
                gameObject.SetActive(_controlPoint.gameObject.activeSelf);

            if (!gameObject.activeSelf)
                return;

            var point = camera.WorldToViewportPoint(_controlPointPosition);
            var localPoint = canvasTransform.NormalizedToLocalPosition(point);
            transform.localPosition = localPoint;

            // The label is rebuilt only when the resource count differs from the last one shown.
            if (_shownResources != _controlPoint.resources)
            {
                _shownResources = _controlPoint.resources;
                resourcesText.text = $"{_controlPoint.resources}/{_controlPoint.maxResources}";
            }
        }
    }
}
