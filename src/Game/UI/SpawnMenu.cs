/*
 * Runs the in-game spawn screen. It listens for the local player controller being added or
 * removed, and opens when that controller's player has a team, when the spectate target becomes a
 * valid spawn point, or when a spawn request fails. While it is open, Update refreshes the team
 * area, the spawn point selector and the respawn countdown each frame. A click projects the mouse
 * onto the world plane z = 0 and asks the player to spawn a tank there. _spawnRequested blocks
 * repeat requests until the tank arrives, the request fails, or Show clears it.
 */
using UnityEngine;
using TMPro;

using Game.TankComponents.Progression;

namespace Game.UI
{
    public class SpawnMenu : MonoBehaviour
    {
        // UI
        [Header("UI Settings")]
        public SpawnMenuTeamArea teamArea;
        public SpawnMenuSpawnPointSelector spawnPointSelector;
        public Game.UI.HUD.Leaderboard leaderboard;
        public TextMeshProUGUI respawnTimer;
        public GameObject respawnMessage;
        public TeamManagementMenu teamMenu;
        public CoinChestPopup coinChestPopup;

        // Audio
        [Header("Audio Settings")]
        public Utilities.Audio.GlobalAudioSourceSettings spawnedAudioSource;

        // data refs
        protected TankPlayerController _controller;

        // State
        protected bool _spawnRequested;
        protected bool _mouseDown;
        /// <summary>
        /// Last whole number of seconds written to the countdown label, so the text is only
        /// rewritten when that number changes.
        /// </summary>
        protected int _lastRespawnSeconds;

        protected void Awake()
        {
            // These handlers are attached in Awake and removed only in OnDestroy, so they keep
            // firing while the menu object is inactive; that is what lets OnControllerAdded open a
            // hidden menu.
            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;

            // Display
            EngramOpenMenu.onFinishOpenEngrams += OnFinishOpenEngrams;
            // Starts hidden until one of the controller, spectate or spawn-failed handlers calls
            // Show.
            gameObject.SetActive(false);
            SocialUserTankUpgradeProgressCollection.RefreshCoinChestAvailable();
            MenuVariableUpdater.SetTopBarVisible(false);

            // Writes shared menu state into the "MenuVariables" collection: tab 0 is selected and
            // the in-game flag is set.
            UIDesigner.GlobalVariableCollection.variableCollections["MenuVariables"].Set("selectedTab", 0);
            UIDesigner.GlobalVariableCollection.variableCollections["MenuVariables"].Set("inGame", true);
        }

        protected void OnDestroy()
        {
            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;
            EngramOpenMenu.onFinishOpenEngrams -= OnFinishOpenEngrams;
        }

        /// <summary>
        /// Update runs only while the menu is active, and does nothing while no controller is
        /// set.
        /// </summary>
        protected void Update()
        {
            if (_controller == null)
            {
                return;
            }

            TankPlayerTeam.TankPlayerTeamPlayersList players = _controller.player.team.players;

            // Per-frame refresh of the child widgets from the current player.
            teamArea.UpdateTeam(_controller.player);
            spawnPointSelector.UpdateSelector();

            // The countdown is visible while respawn time remains, and the message is shown in
            // exactly the opposite state.
            bool respawnTimerActive = _controller.player.timeUntilNextRespawn > 0f;

            // Both toggles call SetActive only when the visible state is out of step with
            // respawnTimerActive.
            if (respawnTimerActive != respawnTimer.gameObject.activeSelf)
            {
                respawnTimer.gameObject.SetActive(respawnTimerActive);
            }

            if (respawnTimerActive == respawnMessage.gameObject.activeSelf)
            {
                respawnMessage.gameObject.SetActive(!respawnTimerActive);
            }

            if (respawnTimerActive == true)
            {
                // Rounds up, so 2.3 s left shows "3" and 0.4 s shows "1"; once the time reaches 0
                // the label is hidden, so "0" is never shown.
                int seconds = Mathf.CeilToInt(_controller.player.timeUntilNextRespawn);

                if (_lastRespawnSeconds != seconds)
                {
                    _lastRespawnSeconds = seconds;
                    respawnTimer.text = _lastRespawnSeconds.ToString();
                }
            }
        }

        public void OnClick()
        {
            // Clicks are dropped while the team menu is open or an engram or chest opening is in
            // progress.
            if (teamMenu.gameObject.activeSelf || EngramOpenMenu.openingEngrams || ChestOpenMenu.openingChest)
            {
                Debug.Log("Bad Spawn Click!");
                return;
            }

            // A spawn is already pending, so a second request is not sent.
            if (_spawnRequested == true)
            {
                return;
            }

            // No tank has been chosen yet, so there is nothing to spawn.
            if (_controller.player.tankSettings == null)
            {
                return;
            }

            // Casts a ray from the follow camera through the mouse onto the plane through the
            // origin facing Vector3.back, which is the world plane z = 0.
            Ray ray = _controller.cameraFollowCamera.ScreenPointToRay(Input.mousePosition);
            Plane plane = new Plane(Vector3.back, Vector3.zero);

            // Raycast returns false when the ray is parallel to the plane or the plane lies behind
            // the camera; the click is then ignored.
            if (plane.Raycast(ray, out float distance) == false)
            {
                return;
            }

            // The hit point lies at z = 0, so converting it to Vector2 loses nothing.
            Vector2 mousePos = ray.GetPoint(distance);

            // Set before the request, since on a host the tank arrives (OnControllerTankAdded)
            // inside SpawnTank.
            _spawnRequested = true;

            // On success the menu plays its optional sound and hides itself; on failure the flag
            // is cleared so the next click can try again.
            if (_controller.player.SpawnTank(mousePos, false) == true)
            {
                if (spawnedAudioSource != null)
                {
                    spawnedAudioSource.Play();
                }

                Hide();
            }
            else
            {
                _spawnRequested = false;
            }
        }

        public void Show()
        {
            // Clearing the pending flag here lets the player retry after a failed or finished
            // spawn.
            _spawnRequested = false;
            gameObject.SetActive(true);
            _mouseDown = false;

            _ = _controller.player.team.players;
            // The leaderboard is limited to 2 entries while this menu is open, and Hide restores
            // its normal size.
            leaderboard.maxLeaderboardSize = 2;
            UIDesigner.GlobalVariableCollection.variableCollections["MenuVariables"].Set("tabsVisible", true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            // Undoes the leaderboard limit set in Show.
            leaderboard.ResetMaxLeaderboardSize();
            UIDesigner.GlobalVariableCollection.variableCollections["MenuVariables"].Set("tabsVisible", false);
        }

        protected void OnControllerAdded(TankPlayerController controller)
        {
            // Keeps only the latest controller; the three subscriptions are removed in
            // OnControllerRemoved through this same field.
            _controller = controller;
            _controller.player.onSpectateTargetChanged += OnPlayerSpectateTargetChanged;
            _controller.player.onSpawnTankFailed += OnSpawnTankFailed;
            _controller.onTankAdded += OnControllerTankAdded;
            spawnPointSelector.SetPlayer(_controller.player);

            // Decide whether or not we need to show this menu
            if (_controller.player.team.isNullReference == false)
            {
                Show();
            }
        }

        protected void OnControllerRemoved(TankPlayerController controller)
        {
            // Unsubscribes through the stored _controller; any other controller argument is
            // ignored.
            if (controller != _controller)
            {
                return;
            }
            _controller.player.onSpectateTargetChanged -= OnPlayerSpectateTargetChanged;
            _controller.player.onSpawnTankFailed -= OnSpawnTankFailed;
            _controller.onTankAdded -= OnControllerTankAdded;
            _controller = null;
            spawnPointSelector.SetPlayer(null);
        }

        protected void OnPlayerSpectateTargetChanged(ISpectateTarget target)
        {
            // Without tank settings or a team there is nothing to spawn, and the selector is not
            // notified.
            if (_controller.player.tankSettings == null || _controller.player.team.isNullReference == true)
            {
                return;
            }

            // The player already has a tank or is waiting for one, so the menu is not reopened.
            if (_controller.tank != null || _spawnRequested == true)
            {
                return;
            }

            // The menu opens only for a valid spawn target and only if it is currently hidden. It
            // then opens the engram menu if engrams are waiting, or else checks the coin chest
            // popup when neither the chest tutorial nor the tier starter pack is showing.
            if (target != null && target.IsValidSpawnPointForPlayer(_controller.player) == true)
            {
                if (gameObject.activeSelf == false)
                {
                    Show();

                    if (SocialUserTankUpgradeProgressCollection.engramInventory.engrams > 0)
                    {
                        EngramOpenMenu.instance.OpenEngrams();
                    }
                    else if (!ChestTutorial.visible && !MenuVariableUpdater.CheckShowTierStarterPack())
                    {
                        coinChestPopup.CheckShow();
                    }
                }
            }

            // Re-enables the selector's navigation buttons, which it disabled when the player
            // asked for another target.
            spawnPointSelector.OnPlayerSpectateTargetChanged();
        }

        protected void OnControllerTankAdded(Game.TankComponents.PlayerTank tank)
        {
            // The requested tank has arrived, so new spawn clicks are allowed again.
            _spawnRequested = false;
        }

        protected void OnSpawnTankFailed(Game.TankPlayerComponents.Messages.SpawnTankFailedReason reason)
        {
            // A refused spawn reopens the menu; Show also clears _spawnRequested.
            Show();
        }

        protected void OnFinishOpenEngrams()
        {
            // Same check as after opening the spawn menu, so the coin chest popup can follow the
            // engram opening once it finishes.
            if (!ChestTutorial.visible && !MenuVariableUpdater.CheckShowTierStarterPack())
            {
                coinChestPopup.CheckShow();
            }
        }
    }
}
