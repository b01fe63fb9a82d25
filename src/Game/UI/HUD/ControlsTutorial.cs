/*
 * Runs a two-step controls tutorial the first time a player tank appears while the player's
 * tutorial index is below 2. Static controller events hook each input controller's tank events. A
 * new tank hides the listed HUD objects and shows the move prompt. Update then advances from the
 * move prompt to the shoot prompt once the tank has moved far enough. It finishes once firing has
 * been held long enough, and then restores the hidden objects and deactivates itself. Removing the
 * tank mid-tutorial also restores them and hides everything.
 */
using UnityEngine;

namespace Game.UI.HUD
{
    public class ControlsTutorial : MonoBehaviour
    {
        public GameObject[] deactivatedGameObjects;
        public GameObject moveInstructions;
        public GameObject shootInstructions;
        public float minMoveDistance = 1.0f;
        public float minFireDuration = 0.5f;

        private TankPlayerControllerInput _controller;
        private Game.TankComponents.PlayerTank _tank;
        private Vector2 _tankStartingPosition;
        private float _shootingStartTime;
        /// <summary>
        /// Set on the first qualifying tank and never cleared, so the tutorial runs at most once
        /// per component even if tanks are removed and added again.
        /// </summary>
        private bool _shown = false;

        protected void Awake()
        {
            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;

            // The handlers subscribed above still fire while this object is inactive, so
            // OnControllerTankAdded can switch it on later; Update runs only while it is active.
            gameObject.SetActive(false);
        }

        protected void OnDestroy()
        {
            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;

            if (_controller != null)
            {
                _controller.onTankAdded -= OnControllerTankAdded;
                _controller.onTankRemoved -= OnControllerTankRemoved;
            }
        }

        protected void Update()
        {
            if (_tank != null)
            {
                if (moveInstructions.activeSelf)
                {
                    // Squared lengths are compared to avoid a square root: with minMoveDistance 1,
                    // a move of (0.6, 0.9) gives 0.36 + 0.81 = 1.17 > 1 and advances to the shoot
                    // prompt.
                    if ((_tank.localPosition - _tankStartingPosition).sqrMagnitude > minMoveDistance * minMoveDistance)
                    {
                        moveInstructions.SetActive(false);
                        shootInstructions.SetActive(true);

                        // A negative start time means firing has not begun yet; the first firing
                        // frame replaces it with the current time.
                        _shootingStartTime = -1.0f;
                    }
                }

                if (shootInstructions.activeSelf)
                {
                    if (_controller.isFiringInput)
                    {
                        if (_shootingStartTime < 0.0f)
                        {
                            _shootingStartTime = Time.time;
                        }
                        else if (Time.time - _shootingStartTime > minFireDuration)
                        {
                            // Firing has been held for longer than minFireDuration, so the
                            // tutorial completes: the prompt goes away, the hidden objects come
                            // back and deactivating this object stops further Update calls.
                            shootInstructions.SetActive(false);

                            for (int i = 0; i < deactivatedGameObjects.Length; ++i)
                            {
                                deactivatedGameObjects[i].SetActive(true);
                            }

                            gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        // Letting go of fire resets the timer, so the duration must be one
                        // continuous hold; with minFireDuration 0.5, two taps of 0.3 seconds each
                        // do not finish the tutorial.
                        _shootingStartTime = -1.0f;
                    }
                }
            }
        }

        private void OnControllerAdded(TankPlayerController controller)
        {
            // Ignores controllers that are not a TankPlayerControllerInput, since the input flag is
            // read from it in Update.
            TankPlayerControllerInput inputController = controller as TankPlayerControllerInput;
            if (inputController == null)
            {
                return;
            }

            // A later input controller replaces the stored one, and Update reads the firing flag
            // from it.
            _controller = inputController;

            controller.onTankAdded += OnControllerTankAdded;
            controller.onTankRemoved += OnControllerTankRemoved;
        }

        private void OnControllerRemoved(TankPlayerController controller)
        {
            if (controller == _controller)
            {
                _controller = null;
            }

            // Tank handlers are removed from whichever controller goes away, not only the stored
            // one.
            controller.onTankAdded -= OnControllerTankAdded;
            controller.onTankRemoved -= OnControllerTankRemoved;
        }

        private void OnControllerTankAdded(Game.TankComponents.PlayerTank tank)
        {
            // The tank is kept, and its position at this moment is the reference point for the
            // move distance check in Update.
            if (Game.TankComponents.Progression.SocialUserTankUpgradeProgressCollection.playerProgress.tutorialIndex < 2 && !_shown)
            {
                _shown = true;
                _tank = tank;
                _tankStartingPosition = _tank.localPosition;

                gameObject.SetActive(true);
                moveInstructions.SetActive(true);
                shootInstructions.SetActive(false);

                // These objects stay hidden while the tutorial runs and are turned back on by
                // completion or by tank removal.
                for (int i = 0; i < deactivatedGameObjects.Length; ++i)
                {
                    deactivatedGameObjects[i].SetActive(false);
                }
            }
        }

        private void OnControllerTankRemoved(Game.TankComponents.PlayerTank tank)
        {
            // The restore happens only while the tutorial is still showing, because completion has
            // already turned these objects back on.
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
                moveInstructions.SetActive(false);
                shootInstructions.SetActive(false);

                for (int i = 0; i < deactivatedGameObjects.Length; ++i)
                {
                    deactivatedGameObjects[i].SetActive(true);
                }
            }

            // Clearing the tank stops Update from advancing; because _shown stays true, a new tank
            // will not restart the tutorial.
            _tank = null;
        }
    }
}
