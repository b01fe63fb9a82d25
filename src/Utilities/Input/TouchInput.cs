using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utilities.Input
{
    /// <summary>
    /// Struct information regarding an object pressed through the <see cref="InputCamera"/>. Sent
    /// to colliders with SendMessage and read in OnPress function.
    /// </summary>
	public struct PressInfo
	{
        /// <summary>
        /// Whether pressed or released
        /// </summary>
        public bool pressed;
        /// <summary>
        /// Reference to raw input object responsible for OnPress
        /// </summary>
        public TouchInput input;

        /// <summary>
        /// Construct new press info
        /// </summary>
        /// <param name="p">Is pressed</param>
        /// <param name="w">The input responsible for the press</param>
        public PressInfo(bool p, TouchInput w) {
            pressed = p;
            input = w;
        }
	}

    /// <summary>
    /// Low level touch input representation. Stores information about a specific touch screen input
    /// </summary>
    public class TouchInput
    {
        /// <summary>
        /// Index of this input object
        /// </summary>
        public int index;

        /// <summary>
        /// UnityEngine.Touch object identifier
        /// </summary>
        public int touchIndex;

        /// <summary>
        /// System identifier so that we can handle overlaps
        /// </summary>
        public int fingerId;

        /// <summary>
        /// Decided once in BeginInput; while false, UpdateInputPhase reports NONE for the rest of
        /// that touch.
        /// </summary>
        private bool _canAcceptInput;

        /// <summary>
        /// Screen position where the touch began
        /// </summary>
        public Vector2 startPosition { get; protected set; }
        /// <summary>
        /// Current screen position
        /// </summary>
        public Vector2 position { get; protected set; }
        /// <summary>
        /// Screen position from previous occurance of this touch
        /// </summary>
        public Vector2 lastPosition { get; protected set; }
        /// <summary>
        /// Difference between position and last position
        /// </summary>
        public Vector2 deltaPosition { get; protected set; }

        /// <summary>
        /// Time when touch began
        /// </summary>
        public float startTime { get; protected set; }
        /// <summary>
        /// Total time of occurance
        /// </summary>
        public float totalTime { get; protected set; }
        /// <summary>
        /// Time of last update occurance
        /// </summary>
        public float lastTime { get; protected set; }
        /// <summary>
        /// Time between this update and last update
        /// </summary>
        public float deltaTime { get; protected set; }

        /// <summary>
        /// General input phase. <see cref="InputPhase"/>
        /// </summary>
        /// <value>Current input phase</value>
        public InputPhase inputPhase { get; protected set; }
        /// <summary>
        /// Current swipe state
        /// </summary>
        public SwipePhase swipePhase { get; protected set; }
        /// <summary>
        /// Whether or not this input was assigned to a valid camera
        /// </summary>
        public bool uncaught { get; protected set; }
        /// <summary>
        /// If this input corresponds to a collider in a scene, the raycast used to find it
        /// </summary>
        public Ray cameraRay { get; protected set; }
        /// <summary>
        /// If this input corresponds to a collider in a scene, the hit structure
        /// </summary>
        public RaycastHit selectionInfo { get; protected set; }

        /// <summary>
        /// If this input corresponds to a valid camera, a reference to that camera
        /// </summary>
        public InputCamera camera { get; protected set; }

        /// <summary>
        /// Generate input with given ID
        /// </summary>
        /// <param name="ind">ID of this object</param>
        public TouchInput(int ind) {
            // A fingerId of -1 marks the slot free for AssignTouchIndices; touchIndex ends at -1
            // until a finger is assigned.
            index = ind;
            touchIndex = ind;
            fingerId = -1;
            touchIndex = -1;
        }

        /// <summary>
        /// Main update loop. Called from input manager
        /// </summary>
        /// <param name="cameras">The input manager's current set of cameras.</param>
        public void Update(List<InputCamera> cameras) {
            // Unassigned or out-of-range slots reset both phases but keep their last positions and
            // times.
            if(touchIndex < 0) {
                inputPhase = InputPhase.NONE;
                swipePhase = SwipePhase.NONE;
                return;
            }

            if(touchIndex >= UnityEngine.Input.touchCount) {
                inputPhase = InputPhase.NONE;
                swipePhase = SwipePhase.NONE;
                return;
            }

            TouchPhase touchPhase = UnityEngine.Input.touches[touchIndex].phase;
            position = UnityEngine.Input.touches[touchIndex].position;
            fingerId = UnityEngine.Input.touches[touchIndex].fingerId;

            // Must run before UpdateInputPhase, which reads the _canAcceptInput flag and camera
            // set here.
            if (touchPhase == TouchPhase.Began)
                BeginInput(cameras);

            inputPhase = UpdateInputPhase(touchPhase);
            // Runs before EndInput so the release frame still has a selection to send OnClick to.
            UpdateClickedCollider();

            // Frees the slot for the next finger; the phase stays ENDED, so timing and swipe still
            // update this frame.
            if (touchPhase == TouchPhase.Ended || touchPhase == TouchPhase.Canceled)
                EndInput();

            if (inputPhase == InputPhase.NONE)
                return;

            deltaPosition = position - lastPosition;
            lastPosition = position;
            deltaTime = Time.time - lastTime;
            lastTime = Time.time;
            totalTime += deltaTime;

            swipePhase = UpdateSwipePhase();
        }

        protected void BeginInput(List<InputCamera> cameras) {
            startPosition = position;
            lastPosition = position;
            startTime = Time.time;
            lastTime = startTime;
            totalTime = 0;

            // Touches that begin over UI or while a UI object is selected are rejected for their
            // whole lifetime.
            if(EventSystem.current != null) {
                if (EventSystem.current.currentSelectedGameObject != null ||
                    EventSystem.current.IsPointerOverGameObject(fingerId)) {
                    _canAcceptInput = false;
                    return;
                }
            }

            _canAcceptInput = true;
            // The first camera in list order that accepts the touch wins.
            for(int i = 0; i < cameras.Count; i++) {
                if(CheckInput(cameras[i])) {
                    this.camera = cameras[i];
                    return;
                }
            }
        }

        protected void EndInput() {
            fingerId = -1;
            touchIndex = -1;
            camera = null;
            selectionInfo = new RaycastHit();
        }

        /// <summary>
        /// A catch-all camera claims without a raycast. Otherwise a collider within 1000 units on the
        /// camera's collisionLayers counts.
        /// </summary>
        protected bool CheckInput(InputCamera cam) {
            if (!cam.inputEnabled)
                return false;

            if (cam.catchAllInputs)
                return true;

            return Physics.Raycast(cam.attachedCamera.ScreenPointToRay(position), 1000f, cam.collisionLayers.value);
        }

        /// <summary>
        /// A collider is only picked up on the BEGAN frame; sliding onto one later never presses
        /// it. Sliding off sends OnPress(false) and drops it for the rest of the touch. Releasing
        /// while still over it sends OnClick.
        /// </summary>
        protected void UpdateClickedCollider() {
            if (inputPhase == InputPhase.NONE)
                return;

            if(camera == null) {
                uncaught = true;
                return;
            }

            cameraRay = camera.attachedCamera.ScreenPointToRay(position);
            RaycastHit selection;
            if(selectionInfo.collider == null) {
                if (inputPhase != InputPhase.BEGAN)
                    return;

                uncaught = !Physics.Raycast(cameraRay, out selection, 1000, camera.collisionLayers.value);
                if (uncaught)
                    return;

                selectionInfo = selection;
                selectionInfo.collider.SendMessage("OnPress", new PressInfo(true, this), SendMessageOptions.DontRequireReceiver);
                return;
            }

            // Tests only the pressed collider, so other objects in front do not end the press.
            if(!selectionInfo.collider.Raycast(cameraRay, out selection, 1000)) {
                Collider oldCol = selectionInfo.collider;
                selectionInfo = new RaycastHit();
                oldCol.SendMessage("OnPress", new PressInfo(false, this), SendMessageOptions.DontRequireReceiver);
                return;
            }

            selectionInfo = selection;
            if(inputPhase == InputPhase.ENDED)
                selectionInfo.collider.SendMessage("OnClick", this, SendMessageOptions.DontRequireReceiver);
        }

        protected InputPhase UpdateInputPhase(TouchPhase phase) {
            if (!_canAcceptInput)
                return InputPhase.NONE;

            InputSettings settings;
            if (camera != null)
                settings = camera.settings;
            else
                settings = InputManager.current.settings;

            // Slot index against the limit: allowedInputs of 2 admits slots 0 and 1. A claiming
            // camera's settings take precedence over the manager's.
            if (settings.allowedInputs <= index)
                return InputPhase.NONE;

            switch(phase) {
                case TouchPhase.Began:
                    return InputPhase.BEGAN;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    return InputPhase.ENDED;
                default:
                    return InputPhase.HELD;
            }
        }

        protected SwipePhase UpdateSwipePhase() {
            InputSettings settings;
            if (camera != null)
                settings = camera.settings;
            else
                settings = InputManager.current.settings;

            if (inputPhase == InputPhase.NONE)
                return SwipePhase.NONE;

            // A touch reports one directional swipe, then SWIPEHELD until its slot resets.
            if (swipePhase != SwipePhase.NONE)
                return SwipePhase.SWIPEHELD;

            // Divided by DPI, so distances and swipeTolerance are in inches.
            Vector2 dif = (position - startPosition) / InputManager.current.screenDPI;
            if (dif.x > 0)
                dif.x = ProcessSwipeDelta(dif.x, settings.swipeRight);
            else
                dif.x = -ProcessSwipeDelta(-dif.x, settings.swipeLeft);

            if (dif.y > 0)
                dif.y = ProcessSwipeDelta(dif.y, settings.swipeUp);
            else
                dif.y = -ProcessSwipeDelta(-dif.y, settings.swipeDown);

            // Filtering runs before the comparison, so a rejected direction drops out: x 0.3 with
            // right swipes disallowed and y 0.15 upward gives SWIPEUP. Ties go to the vertical
            // axis.
            if(Mathf.Abs(dif.x) > Mathf.Abs(dif.y)) {
                if (dif.x > 0)
                    return SwipePhase.SWIPERIGHT;
                else if (dif.x < 0)
                    return SwipePhase.SWIPELEFT;
            }
            else {
                if (dif.y > 0)
                    return SwipePhase.SWIPEUP;
                else if (dif.y < 0)
                    return SwipePhase.SWIPEDOWN;
            }

            return SwipePhase.NONE;
        }

        /// <summary>
        /// Any maxSwipeTime of zero or less disables the time limit. Since delta is never negative
        /// here, a negative swipeTolerance lets any movement through.
        /// </summary>
        protected float ProcessSwipeDelta(float delta, SwipeSettings settings) {
            if (!settings.allowed)
                return 0;

            if (settings.maxSwipeTime > 0f && totalTime > settings.maxSwipeTime)
                return 0f;

            // With swipeOnRelease, only the ENDED frame can produce a swipe.
            if (settings.swipeOnRelease && inputPhase != InputPhase.ENDED)
                return 0;

            if (delta < settings.swipeTolerance)
                return 0;

            return delta;
        }
    }
}
