using Utilities.Extensions;
using Utilities.Input;

namespace Game.UI
{
    /// <summary>
    /// Manages the rendering and display of joysticks.
    /// </summary>
    public class JoystickManager : UnityEngine.MonoBehaviour
    {
        /// <summary>Shows where the tank should move.</summary>
        public UnityEngine.RectTransform moveIndicator;
        /// <summary>Joystick for aiming.</summary>
        public Joystick aimJoystick;
        /// <summary>Indicates when the tank is firing.</summary>
        public UnityEngine.GameObject firingIndicator;
        /// <summary>Graphic to indicate when firing.</summary>
        public UnityEngine.UI.Graphic firingGraphic;
        /// <summary>Color of the firing graphie when aiming.</summary>
        public UnityEngine.Color firingGraphicAimingColor;
        /// <summary>Color of the firing graphie when firing.</summary>
        public UnityEngine.Color firingGraphicFiringColor;

        /// <summary>Transform of this joystick manager.</summary>
        protected UnityEngine.RectTransform _rectTransform;
        /// <summary>Controller attached to this joystick manager.</summary>
        protected TankPlayerControllerInput _controller;

        /// <summary>Gets references to components.</summary>
        protected void Awake()
        {
            _rectTransform = GetComponent<UnityEngine.RectTransform>();
            // These are static events, so the matching unsubscribe in OnDestroy is required.
            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;
            UserSettings.onShowJoysticksChanged += OnShowJoysticksChanged;
            
            // The manager starts hidden and only shows once the controller has a tank and
            // showJoysticks is on.
            gameObject.SetActive(false);
        }

        /// <summary>Unregisters events.</summary>
        protected void OnDestroy()
        {
            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;
            UserSettings.onShowJoysticksChanged -= OnShowJoysticksChanged;

            // This detaches from the controller's tank events so the controller keeps no
            // references to this object.
            if (_controller != null)
            {
                OnControllerRemoved(_controller);
                _controller = null;
            }
        }

        /// <summary>
        /// Update joystick position and stick displays.
        /// </summary>
        protected void Update()
        {
            if (_controller == null)
            {
                return;
            }

            // The joystick indices come from the controller and must be valid in joystickInputs.
            aimJoystick.UpdateJoystick(_rectTransform, InputManager.current.joystickInputs[_controller.aimJoystick]);
            firingIndicator.SetActive(_controller.isFiringInput);
            firingGraphic.color = _controller.isFiringInput ? firingGraphicFiringColor : firingGraphicAimingColor;

            var move = InputManager.current.joystickInputs[_controller.moveJoystick];
            var diameter = move.radius * 2.0f;
            moveIndicator.sizeDelta = _rectTransform.NormalizedToLocalScale(new UnityEngine.Vector2(diameter / UnityEngine.Screen.width, diameter / UnityEngine.Screen.height));
            // While touched, the indicator follows the stick tip at centre + axis × radius in
            // pixels. Otherwise it rests at the default centre.
            if (move.input)
            {
                moveIndicator.localPosition = _rectTransform.NormalizedToLocalPosition(new UnityEngine.Vector2((move.center.x + move.axis.x * move.radius) / UnityEngine.Screen.width, (move.center.y + move.axis.y * move.radius) / UnityEngine.Screen.height));
            }
            else
            {
                moveIndicator.localPosition = _rectTransform.NormalizedToLocalPosition(new UnityEngine.Vector2(move.defaultCenter.x / UnityEngine.Screen.width, move.defaultCenter.y / UnityEngine.Screen.height));
            }
        }

        /// <summary>
        /// Controller for this joystick manager has been added.
        /// </summary>
        protected void OnControllerAdded(TankPlayerController controller)
        {
            // Controllers that are not input-driven leave _controller null, and the joysticks stay
            // hidden.
            _controller = controller as TankPlayerControllerInput;
            if (!_controller)
            {
                return;
            }
            controller.onTankAdded += OnControllerAddTank;
            controller.onTankRemoved += OnControllerRemoveTank;
        }

        /// <summary>
        /// Controller for this joystick manager has been removed.
        /// </summary>
        protected void OnControllerRemoved(TankPlayerController controller)
        {
            _controller = null;
            // The controller passed in can differ from _controller, so this unsubscribes from the
            // one being removed.
            controller.onTankAdded -= OnControllerAddTank;
            controller.onTankRemoved -= OnControllerRemoveTank;
        }

        /// <summary>
        /// Controller added a tank.
        /// </summary>
        protected void OnControllerAddTank(TankComponents.Tank tank)
        {
            if (UserSettings.showJoysticks)
            {
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Controller removed a tank.
        /// </summary>
        protected void OnControllerRemoveTank(TankComponents.Tank tank)
        {
            // With no tank there is nothing to steer, so the joysticks are hidden.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// User changed the settings for where to show joysticks.
        /// </summary>
        protected void OnShowJoysticksChanged(bool on)
        {
            if (!on)
            {
                gameObject.SetActive(false);
            }
            else
            {
                // Turning joysticks on only shows them while the controller has a tank.
                // With no controller the joysticks stay hidden.
                gameObject.SetActive(_controller != null && _controller.tank != null);
            }
        }
    }
}
