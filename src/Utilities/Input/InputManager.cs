#define USE_TOUCH

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utilities.Input
{
    /// <summary>
    /// Central manager for input. Polls for inputs on each touch/mouse event and
    /// aggregates them together based on settings. Also polls all the Axis and
    /// Button input objects in the scene to update their values
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Fixed, so inputPlatform always reports TOUCH.
        /// </summary>
        private const InputPlatform _inputPlatform = InputPlatform.TOUCH;
        /// <summary>
        /// Current input platform (editor, Windows, phone, etc)
        /// </summary>
        /// <value>The input platform.</value>
        public static InputPlatform inputPlatform {
            get { return _inputPlatform; }
        }

        /// <summary>
        /// The resource to load for the default input manager.
        /// </summary>
        public const string defaultInputManagerName = "DefaultInputManager";

        /// <summary>
        /// Creates the default input manager by loading the default prefab.
        /// Logs a warning if one already exists
        /// </summary>
        public static void CreateDefaultInputManager() {
            if (current != null) {
                Debug.LogWarning("Input manager already exists, not creating default");
                return;
            }

            GameObject.Instantiate(Resources.Load<InputManager>(defaultInputManagerName));
        }

        /// <summary>
        /// Reference to the current input manager in the scene.
        /// </summary>
        public static InputManager current { get; protected set; }

        /// <summary>
        /// Settings object containing swipe and synamic options
        /// </summary>
        public InputSettings settings;

        /// <summary>
        /// Whether or not the input manager can persist between scene loads. Currently
        /// implementation does not support discontinuous scene loading.
        /// </summary>
        public bool persistent;

        /// <summary>
        /// List of simple input representations for touchscreens. These store
        /// raw structs and have no references to unity lifecycles.
        /// </summary>
        public TouchInput[] inputs { get; protected set; }
        /// <summary>
        /// List of initialized axis inputs read from <see cref="InputConfiguration"/>
        /// </summary>
        public Dictionary<string, AxisInput> axisInputs { get; protected set; }
        /// <summary>
        /// List of initialized button inputs read from <see cref="InputConfiguration"/>
        /// </summary>
        public Dictionary<string, ButtonInput> buttonInputs { get; protected set; }
        /// <summary>
        /// List of initialized joystick inputs read from <see cref="InputConfiguration"/>
        /// </summary>
        public Dictionary<string, JoystickInput> joystickInputs { get; protected set; }

        protected InputBase[] _baseInputs;

        /// <summary>
        /// List of input cameras that aggregate <see cref="TouchInput"/> objects based
        /// on where they occurred on screen and depth.
        /// </summary>
        public List<InputCamera> cameras { get; protected set; }

        /// <summary>
        /// Device dots per inch
        /// </summary>
        public float screenDPI { get; protected set; }

        /// <summary>
        /// Initialize input manager as singleton. Returns if one already exists. Otherwise sets the current
        /// value.
        /// </summary>
        protected void Awake() {
            // A duplicate removes its whole GameObject, including any other components on it, and
            // skips all setup, so its collections stay null.
            if (current != null) {
                Debug.LogWarning("Multiple input managers in scene! Destroying one");
                Destroy(gameObject);
                return;
            }

            current = this;

            if(persistent)
                DontDestroyOnLoad(gameObject);

            // Six slots cap tracked fingers; a finger arriving while all six are taken is ignored.
            inputs = new TouchInput[6];
            for (int i = 0; i < inputs.Length; i++)
                inputs[i] = new TouchInput(i);

            cameras = new List<InputCamera>(5);

            // Screen.dpi reports 0 when unknown. The value converts swipe pixels to inches, so
            // with 165, a 33 pixel drag is 0.2 inches.
            screenDPI = Screen.dpi;
            if (screenDPI == 0)
                screenDPI = 165f;

            InputConfiguration config = InputConfiguration.LoadDefaultConfiguration();

            // Dictionary.Add throws on a repeated name, so two TOUCH entries with the same name
            // abort Awake at this point.
            axisInputs = new Dictionary<string, AxisInput>(config.axes.Length);
            for (int i = 0; i < config.axes.Length; i++)
                if (config.axes[i].platform == InputPlatform.TOUCH)
                    axisInputs.Add(config.axes[i].name, config.axes[i].GetInput());

            buttonInputs = new Dictionary<string, ButtonInput>(config.buttons.Length);
            for (int i = 0; i < config.buttons.Length; i++)
                if (config.buttons[i].platform == InputPlatform.TOUCH)
                    buttonInputs.Add(config.buttons[i].name, config.buttons[i].GetInput());

            joystickInputs = new Dictionary<string, JoystickInput>(config.joysticks.Length);
            for (int i = 0; i < config.joysticks.Length; i++)
                if (config.joysticks[i].platform == InputPlatform.TOUCH)
                    joystickInputs.Add(config.joysticks[i].name, config.joysticks[i].GetInput());

            // Flattened so Update polls every input without enumerating dictionaries; order is
            // axes, buttons, joysticks.
            _baseInputs = new InputBase[axisInputs.Count + buttonInputs.Count + joystickInputs.Count];
            int itBase = 0;
            foreach (InputBase iter in axisInputs.Values) {
                _baseInputs[itBase] = iter;
                itBase++;
            }
            foreach (InputBase iter in buttonInputs.Values) {
                _baseInputs[itBase] = iter;
                itBase++;
            }
            foreach (InputBase iter in joystickInputs.Values) {
                _baseInputs[itBase] = iter;
                itBase++;
            }
        }

        /// <summary>
        /// Polls all the touch inputs and aggregates them together
        /// </summary>
        protected virtual void Update() {
            // Order matters: slots must be matched to this frame's touches before they update, and
            // control inputs read the touch slots only after those updated.
            AssignTouchIndices();

            for (int i = 0; i < inputs.Length; i++)
                inputs[i].Update(cameras);

            for(int i = 0; i < _baseInputs.Length; i++)
                _baseInputs[i].Update(inputs);
        }

        /// <summary>
        /// Checked so that a destroyed duplicate does not clear the reference to the manager that
        /// is still active.
        /// </summary>
        protected void OnDestroy() {
            if (current == this)
                current = null;
        }

        /// <summary>
        /// Add a new camera after initialization
        /// </summary>
        /// <param name="cam">Cam to add</param>
        public void AddCamera(InputCamera cam) {
            // Sorted with InputCamera's own comparison; the resulting order decides which camera
            // claims a new touch first.
            cameras.Add(cam);
            cameras.Sort();
        }

        /// <summary>
        /// Remove camera from input manager. No error checking.
        /// </summary>
        /// <param name="cam">Cam to remove</param>
        public void RemoveCamera(InputCamera cam) {
            // List.Remove keeps the remaining order, so no re-sort is needed.
            cameras.Remove(cam);
        }
        
        /// <summary>
        /// Calls are dropped at compile time unless USE_TOUCH is defined where they are made;
        /// without it slots never receive a finger.
        /// </summary>
        [System.Diagnostics.Conditional("USE_TOUCH")]
        protected void AssignTouchIndices() {
            // Slots are matched by fingerId, not by position in Input.touches, and touchIndex is
            // refreshed every frame because that position can change between frames.
            for(int i = 0; i < UnityEngine.Input.touchCount; i++) {
                Touch t = UnityEngine.Input.touches[i];
                TouchInput input = null;
                for(int j = 0; j < inputs.Length; j++) {
                    if(t.fingerId == inputs[j].fingerId) {
                        input = inputs[j];
                        input.touchIndex = i;
                        break;
                    }
                }

                // A new finger takes the first free slot, one whose fingerId is negative.
                if(input == null) {
                    for(int j = 0; j < inputs.Length; j++) {
                        if(inputs[j].fingerId < 0) {
                            input = inputs[j];
                            input.fingerId = t.fingerId;
                            input.touchIndex = i;
                            break;
                        }
                    }
                }         
            }
        }
    }
}
