/*
 * Shows a warning and an arrow while the local player's tank is inside the battle royale area but
 * outside the end circle, with the arrow pointing from the tank toward the circle's center. The
 * current controller is tracked through TankPlayerController's static added and removed events.
 * LateUpdate recomputes visibility every frame from that controller and BattleRoyale's static
 * state.
 */
namespace Game.UI
{
    /// <summary>
    /// Manages warning message and arrow for battle royale navigation.
    /// </summary>
    public class BattleRoyaleNavigator : UnityEngine.MonoBehaviour
    {
        /// <summary>Object to rotate in the direction of navigation.</summary>
        public UnityEngine.Transform arrow;
        /// <summary>Shown when object is outside the battle royale area.</summary>
        public UnityEngine.GameObject warning;

        /// <summary>
        /// Set and cleared only by the controller events; while it is null both elements are
        /// hidden.
        /// </summary>
        private TankPlayerController _controller;

        private void Awake()
        {
            // These are static events, so the handlers are removed again in OnDestroy.
            TankPlayerController.onControllerAdded += OnTankPlayerControllerAdded;
            TankPlayerController.onControllerRemoved += OnTankPlayerControllerRemoved;
        }

        private void OnDestroy()
        {
            TankPlayerController.onControllerAdded -= OnTankPlayerControllerAdded;
            TankPlayerController.onControllerRemoved -= OnTankPlayerControllerRemoved;
        }

        private void LateUpdate()
        {
            var showArrow = true;
            // Any of these cases hides both elements, including a running round whose end circle
            // has zero radius.
            if (_controller == null || _controller.tank == null || BattleRoyale.state != BattleRoyaleState.Running ||
                !BattleRoyale.PositionInBattleRoyale(_controller.tank.localPosition) || UnityEngine.Mathf.Approximately(BattleRoyale.endCircle.radius, 0.0f))
            {
                showArrow = false;
            }
            else
            {
                // Squared distance is compared with squared radius, avoiding a square root: a tank
                // 5 units from the center with radius 4 gives 25 > 16, so the arrow shows.
                var distSqr = ((UnityEngine.Vector2)_controller.tank.transform.localPosition - BattleRoyale.endCircle.position).sqrMagnitude;
                var radius = BattleRoyale.endCircle.radius;
                radius *= radius;
                showArrow = distSqr > radius;
            }

            // SetActive is only called when the desired state differs from the current one.
            if (warning.gameObject.activeSelf != showArrow)
            {
                warning.gameObject.SetActive(showArrow);
            }

            if (arrow.gameObject.activeSelf != showArrow)
            {
                arrow.gameObject.SetActive(showArrow);
            }

            if (!showArrow)
            {
                return;
            }

            var pos = _controller.tank.transform.localPosition;
            arrow.transform.localPosition = pos;
            // Turns the arrow's up axis from the tank toward the end circle's center.
            arrow.transform.up = BattleRoyale.endCircle.position - (UnityEngine.Vector2)pos;
        }

        private void OnTankPlayerControllerAdded(TankPlayerController controller)
        {
            _controller = controller;
        }

        private void OnTankPlayerControllerRemoved(TankPlayerController controller)
        {
            _controller = null;
        }
    }
}
