/*
 * Shows one pop-up message at a time about tanks the player destroyed, who destroyed the player
 * and items the player collected. Player events from the current controller add names to queues
 * and call ProcessNextMessage. ProcessNextMessage does nothing while a tween is running. Otherwise
 * it takes the next message by fixed priority and starts a grow tween. That tween chains into a
 * shrink tween, and OnHide hides the object and pulls the next message. Each event's sound plays
 * right away, even when its message has to wait.
 */
using System.Collections.Generic;
using Game.Drops;
using Game.TankComponents;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities.Audio;
using Utilities.Singletons;

namespace Game.UI.HUD
{
    [RequireComponent(typeof(RectTransform))]
    public class KillMessage : UIBehaviour, ILocalizedObject
    {
        [Header("UI Settings")]
        public TextMeshProUGUI messageText;
        public TextMeshProUGUI nameText;
        public LocalizedString destroyedText;
        public LocalizedString destroyedByText;
        public LocalizedString collectedText;
        public LocalizedString yourselfText;
        public LocalizedString emptyTankText;

        [Header("Audio Settings")]
        public GlobalAudioSourceSettings destroyedTankAudioSource;
        public GlobalAudioSourceSettings tankDestroyedAudioSource;
        public GlobalAudioSourceSettings collectedChestAudioSource;
        public GlobalAudioSourceSettings collectedEngramAudioSource;

        protected RectTransform _rectTransform;
        /// <summary>
        /// First-in, first-out queue of destroyed tank names; each one gets its own message.
        /// </summary>
        protected List<string> _destroyedTankNames;
        protected List<string> _collectedItemNames;
        /// <summary>
        /// A single slot rather than a queue, so a second destroyer arriving before the first is
        /// shown overwrites it.
        /// </summary>
        protected string _destroyerName;
        /// <summary>
        /// Handle of whichever tween is running; its active flag is what blocks new messages while
        /// one is on screen.
        /// </summary>
        protected Tweening.TweenReference _tweenReference;
        protected TankPlayerController _controller;

        public bool showingKillMessage
        {
            get
            {
                // True across both the grow tween and the shrink tween, so it covers the whole
                // time a message is visible.
                return _tweenReference.active;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            _rectTransform = GetComponent<RectTransform>();
            _destroyedTankNames = new List<string>(10);
            _destroyerName = null;
            _collectedItemNames = new List<string>(5);

            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;

            // Hidden until the first message; the controller subscriptions above still work while
            // inactive.
            gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;

            if (_controller != null)
            {
                // Passing the stored controller makes OnControllerRemoved detach this component's
                // player handlers before it is destroyed.
                OnControllerRemoved(_controller);
            }
        }

        public void LogTerms(Dictionary<string, string> terms)
        {
            destroyedText.LogTerms(terms);
            destroyedByText.LogTerms(terms);
            collectedText.LogTerms(terms);
            yourselfText.LogTerms(terms);
            emptyTankText.LogTerms(terms);
        }

        protected void OnControllerAdded(TankPlayerController controller)
        {
            if (_controller != null)
            {
                // Only one controller is tracked, so the previous controller's player handlers are
                // removed before the new one is subscribed.
                OnControllerRemoved(_controller);
            }

            _controller = controller;
            _controller.player.onDestroyedPlayerTank += OnDestroyedPlayerTank;
            _controller.player.onTankDestroyedByPlayer += OnTankDestroyedByPlayer;

            _controller.player.onChestCollected += OnPlayerCollectedChest;
            _controller.player.onEngramCollected += OnPlayerCollectedEngram;
        }

        /// <summary>
        /// Unsubscribes through the stored controller; any other controller argument is ignored.
        /// </summary>
        protected void OnControllerRemoved(TankPlayerController controller)
        {
            if (controller != _controller)
            {
                return;
            }
            _controller.player.onDestroyedPlayerTank -= OnDestroyedPlayerTank;
            _controller.player.onTankDestroyedByPlayer -= OnTankDestroyedByPlayer;

            _controller.player.onChestCollected -= OnPlayerCollectedChest;
            _controller.player.onEngramCollected -= OnPlayerCollectedEngram;

            _controller = null;
        }

        protected void OnDestroyedPlayerTank(DestroyedPlayerTankInfo info)
        {
            // A destroyed tank with no player behind it is named with the localized empty-tank
            // text instead of info.name.
            string name = info.player.isNullReference ? emptyTankText.text : info.name;

            _destroyedTankNames.Add(name);

            ProcessNextMessage();

            if (destroyedTankAudioSource != null)
            {
                destroyedTankAudioSource.Play();
            }
        }

        protected void OnTankDestroyedByPlayer(DestroyedPlayerTankInfo info)
        {
            // The name shown is info.name only for a real player other than this controller's own
            // player; a missing player or this controller's own player shows the localized
            // yourself text.
            _destroyerName = !info.player.isNullReference && info.player != _controller.player ? info.name : yourselfText.text;

            ProcessNextMessage();

            if (tankDestroyedAudioSource != null)
            {
                tankDestroyedAudioSource.Play();
            }
        }

        protected void OnPlayerCollectedChest(Chest chest)
        {
            _collectedItemNames.Add(chest.localizedDisplayName);

            ProcessNextMessage();

            if (collectedChestAudioSource != null)
            {
                collectedChestAudioSource.Play();
            }
        }

        protected void OnPlayerCollectedEngram(Engram engram)
        {
            _collectedItemNames.Add(engram.localizedDisplayName);

            ProcessNextMessage();

            if (collectedEngramAudioSource != null)
            {
                collectedEngramAudioSource.Play();
            }
        }

        protected void ProcessNextMessage()
        {
            // While a message is animating, new events only queue; OnHide calls back in here to
            // drain them.
            if (_tweenReference.active)
            {
                return;
            }

            // The priority is fixed: every queued destroyed tank goes first, then the destroyer,
            // then collected items. A kill arriving while a pickup waits is shown before it.
            if (_destroyedTankNames.Count > 0)
            {
                string name = _destroyedTankNames[0];
                _destroyedTankNames.RemoveAt(0);
                Show(destroyedText.text, name);
            }
            else if (!string.IsNullOrEmpty(_destroyerName))
            {
                string name = _destroyerName;
                _destroyerName = null;
                Show(destroyedByText.text, name);
            }
            else if (_collectedItemNames.Count > 0)
            {
                string name = _collectedItemNames[0];
                _collectedItemNames.RemoveAt(0);
                Show(collectedText.text, name);
            }
        }

        protected void Show(string message, string name)
        {
            messageText.text = message;
            nameText.text = name;
            gameObject.SetActive(true);

            // Each message starts at zero scale so the first tween grows it to full size.
            _rectTransform.localScale = Vector3.zero;
            _tweenReference = SingletonMonoBehaviour<Tweening>.instance.ScaleTo(_rectTransform, 0.2f, Vector3.one, 0.0f, TweenEasing.Back.EaseOut).SetCompletionHandler(OnShow).GetReference();
        }

        protected void OnShow()
        {
            // Once the grow tween completes, a second tween scales the message back to zero using
            // 0.2 and 1.5 as its timing arguments, and OnHide runs when it ends.
            _tweenReference = SingletonMonoBehaviour<Tweening>.instance.ScaleTo(_rectTransform, 0.2f, Vector3.zero, 1.5f, TweenEasing.Quadratic.EaseIn).SetCompletionHandler(OnHide).GetReference();
        }

        protected void OnHide()
        {
            gameObject.SetActive(false);

            // By now the shrink tween has finished, so the next queued message, if any, can start
            // at once.
            ProcessNextMessage();
        }
    }
}
