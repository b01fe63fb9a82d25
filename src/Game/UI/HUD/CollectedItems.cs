/*
 * Shows the local player's collected capsule count and chest count while that player has a tank.
 * It tracks only controllers that are TankPlayerControllerInput and subscribes to their tank added
 * and removed events. Those events switch the object on or off, and on tank added the cached
 * counts reset. While active, Update polls the static inventories every frame and rewrites a label
 * only when its count changes.
 */
using Game.TankComponents.Progression;
using TMPro;
using UnityEngine;

namespace Game.UI.HUD
{
    public class CollectedItems : MonoBehaviour, ILocalizedObject
    {
        public TextMeshProUGUI collectedCapsulesText;
        public TextMeshProUGUI collectedChestsText;
        public LocalizedString fullString;

        /// <summary>
        /// The input controller whose tank events are subscribed. OnDestroy uses it to unsubscribe.
        /// </summary>
        protected TankPlayerControllerInput _controller;
        protected int _collectedCapsules;
        protected int _collectedChests;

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

            // Unhooks the tank events of a controller still held so it does not call back into a
            // destroyed component.
            if (_controller != null)
            {
                OnControllerRemoved(_controller);
                _controller = null;
            }
        }

        protected void Update()
        {
            if (_collectedCapsules != SocialUserTankUpgradeProgressCollection.engramInventory.engrams)
            {
                _collectedCapsules = SocialUserTankUpgradeProgressCollection.engramInventory.engrams;
                collectedCapsulesText.text = $"x{_collectedCapsules}";
            }

            var collectedChests = SocialUserTankUpgradeProgressCollection.chestInventory.chestCount;

            if (_collectedChests != collectedChests)
            {
                _collectedChests = collectedChests;

                // Four chests is the cap shown. For example, 3 shows "3/4", and 4 or more shows
                // the full text.
                if (_collectedChests < 4)
                    collectedChestsText.text = $"{_collectedChests}/{4}";
                else
                    collectedChestsText.text = fullString.text;
            }
        }

        public void LogTerms(System.Collections.Generic.Dictionary<string, string> terms)
        {
            fullString.LogTerms(terms);
        }

        protected void OnControllerAdded(TankPlayerController controller)
        {
            _controller = controller as TankPlayerControllerInput;
            // Controllers that are not input controllers are ignored, and their tank events are
            // never subscribed.
            if (!_controller) return;
            controller.onTankAdded += OnControllerAddTank;
            controller.onTankRemoved += OnControllerRemoveTank;
        }

        /// <summary>
        /// Runs for any removed controller. Removing handlers that were never added has no effect
        /// in C#.
        /// </summary>
        protected void OnControllerRemoved(TankPlayerController controller)
        {
            _controller = null;
            controller.onTankAdded -= OnControllerAddTank;
            controller.onTankRemoved -= OnControllerRemoveTank;
        }

        protected void OnControllerAddTank(Game.TankComponents.Tank tank)
        {
            gameObject.SetActive(true);
            // -1 differs from any count, so the next Update rewrites both labels for the new tank.
            _collectedCapsules = -1;
            _collectedChests = -1;
        }

        protected void OnControllerRemoveTank(Game.TankComponents.Tank tank)
        {
            gameObject.SetActive(false);
        }
    }
}
