/*
 * Builds one ControlPointInfo label per control point found at Awake, parents each under this
 * canvas, and updates them all every LateUpdate. Running in LateUpdate places the labels after
 * other scripts have moved objects in that frame.
 */
using UnityEngine;
using Utilities.Singletons;

namespace Game.UI.HUD
{
    [RequireComponent(typeof(RectTransform))]
    public class ControlPointInfoManager : SingletonMonoBehaviourScene<ControlPointInfoManager>
    {
        public ControlPointInfo controlPointInfoPrefab;

        protected RectTransform _canvasTransform;
        protected ControlPointInfo[] _controlPointInfo;
        protected Camera _camera;

        protected override void Awake()
        {
            base.Awake();
            _canvasTransform = GetComponent<RectTransform>();

            // The search runs once. Control points created later are not tracked, and Unity's
            // default search skips inactive objects.
            var controlPoints = FindObjectsOfType<ControlPoint>();
            _controlPointInfo = new ControlPointInfo[controlPoints.Length];

            for (var i = 0; i < controlPoints.Length; i++)
            {
                _controlPointInfo[i] = Instantiate(controlPointInfoPrefab);
                _controlPointInfo[i].transform.SetParent(_canvasTransform);
                // Reset after parenting, because SetParent keeps world scale by default and the
                // canvas scale would otherwise distort the label.
                _controlPointInfo[i].transform.localScale = Vector3.one;
                _controlPointInfo[i].Initialize(controlPoints[i]);
            }
        }

        protected void LateUpdate()
        {
            // The main camera is looked up until one exists, and no label is updated in frames
            // without it.
            if (_camera == null) _camera = Camera.main;
            if (_camera == null || _canvasTransform == null) return;

            for (var i = 0; i < _controlPointInfo.Length; i++)
                _controlPointInfo[i].UpdateControlPoint(_camera, _canvasTransform);
        }
    }
}
