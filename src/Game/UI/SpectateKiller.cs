/*
 * After the local tank is destroyed by another player, this panel appears and, after
 * spectateKillerDelay seconds, switches the camera to the killer. In a tutorial it loads the
 * "Menu" scene instead. Continue skips the wait and spectates the best target, or loads "Menu" in
 * a tutorial. The panel hides itself once the spectate target becomes a non-null target that is
 * not the killer. _continueClicked lets Continue act once per death; it is cleared again on the
 * next death.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Game.UI.Tutorial;

namespace Game.UI
{
    public class SpectateKiller : MonoBehaviour
    {
        // Settings
        public float spectateKillerDelay = 2.5f;

        // Data refs
        protected TankPlayerController _controller;

        // State
        protected Game.TankPlayer.TankPlayerReference _killer;
        protected bool _continueClicked;

        protected void Awake()
        {
            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;
            gameObject.SetActive(false);
        }

        protected void OnDestroy()
        {
            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;
        }

        public void Hide()
        {
            if (gameObject.activeSelf == false)
            {
                return;
            }

            // Cancels a pending delayed spectate before clearing the stored killer.
            StopAllCoroutines();
            _killer = Game.TankPlayer.TankPlayerReference.nullReference;

            gameObject.SetActive(false);
        }

        public void Continue()
        {
            if (_continueClicked == false)
            {
                // Stops the pending killer spectate so it cannot override the choice made here.
                StopAllCoroutines();

                // Show the spawn menu
                _continueClicked = true;

                if (Tutorial.Tutorial.currentInstanceMessage != null)
                {
                    SceneManager.LoadScene("Menu");
                }
                else
                {
                    _controller.player.SpectateBestTarget();
                }
            }
        }

        // Event Handlers
        protected void OnControllerAdded(TankPlayerController controller)
        {
            _controller = controller;

            controller.player.onTankDestroyedByPlayer += OnTankDestroyedByPlayer;
            controller.player.onSpectateTargetChanged += OnPlayerSpectateTargetChanged;
        }

        protected void OnControllerRemoved(TankPlayerController controller)
        {
            controller.player.onTankDestroyedByPlayer -= OnTankDestroyedByPlayer;
            controller.player.onSpectateTargetChanged -= OnPlayerSpectateTargetChanged;
            _controller = null;
        }

        protected void OnTankDestroyedByPlayer(DestroyedPlayerTankInfo info)
        {
            // Re-arms Continue and starts a new delay for this death.
            _continueClicked = false;
            gameObject.SetActive(true);
            _killer = info.player;
            StartCoroutine(DelayedSpectateKiller(_killer));
        }

        protected void OnPlayerSpectateTargetChanged(ISpectateTarget target)
        {
            if (gameObject.activeSelf == false || target == null)
            {
                return;
            }

            Game.TankPlayer player = target as Game.TankPlayer;

            // A null target returns earlier and leaves the panel open; any other target except the
            // killer closes it.
            if (player == null || _killer != player)
            {
                Hide();
            }
        }

        protected IEnumerator DelayedSpectateKiller(Game.TankPlayer.TankPlayerReference killer)
        {
            // WaitForSeconds uses scaled game time, and deactivating the object stops the
            // coroutine before it resumes.
            yield return new WaitForSeconds(spectateKillerDelay);

            if (Tutorial.Tutorial.currentInstanceMessage != null)
            {
                SceneManager.LoadScene("Menu");
            }
            else
            {
                _controller.player.SpectatePlayer(killer);
            }
        }
    }
}
