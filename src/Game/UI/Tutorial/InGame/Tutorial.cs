/*
 * Tracks whether the player has held move input and fire input for long enough, and exposes the
 * results as static flags. TutorialMessageGroup conditions read these flags. The controller comes
 * from the static added and removed events. Each frame the input is sampled before base.Update
 * runs, so the flags are current when the base class evaluates messages.
 */
using UnityEngine;

namespace Game.UI.Tutorial.InGame
{
    public class Tutorial : Tutorial<TutorialMessageGroup>
    {
        public float minimumMoveTime;
        public float minimumFireTime;

        /// <summary>
        /// Static, and set only to true here, so once reached they stay true across tutorial
        /// instances for the rest of the session.
        /// </summary>
        public static bool playerHasMoved { get; protected set; }
        public static bool playerHasFired { get; protected set; }

        protected TankPlayerController _controller;

        protected bool _moveInput;
        protected bool _firingInput;
        protected float _moveInputStartTime;
        protected float _firingInputStartTime;

        protected override void Awake()
        {
            base.Awake();
            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;
        }

        protected override void Update()
        {
            // Without a controller no input is tracked, but the base update still runs.
            if (!_controller) { base.Update(); return; }

            if (!playerHasMoved)
            {
                var moveInput = _controller.isMoveInput;
                // The start time is taken on the press edge, and a release clears the flag, so the
                // hold must be unbroken. With minimumMoveTime 1, a press at 10.0 still held at
                // 11.05 counts, while a release at 10.5 restarts timing on the next press.
                if (moveInput != _moveInput)
                {
                    _moveInput = moveInput;
                    if (_moveInput)
                        _moveInputStartTime = Time.time;
                }

                // Uses a strict comparison, so a minimum of 0 still needs one later frame with a
                // larger time.
                if (_moveInput && Time.time - _moveInputStartTime > minimumMoveTime)
                    playerHasMoved = true;
            }

            if (!playerHasFired)
            {
                var firingInput = _controller.isFiringInput;
                if (firingInput != _firingInput)
                {
                    _firingInput = firingInput;
                    if (_firingInput)
                        _firingInputStartTime = Time.time;
                }

                // Same unbroken-hold rule as for movement, timed against minimumFireTime.
                if (_firingInput && Time.time - _firingInputStartTime > minimumFireTime)
                    playerHasFired = true;
            }

            base.Update();
        }

        protected void OnControllerAdded(TankPlayerController controller)
        {
            _controller = controller;
        }

        protected void OnControllerRemoved(TankPlayerController controller)
        {
            _controller = null;
        }
    }
}
