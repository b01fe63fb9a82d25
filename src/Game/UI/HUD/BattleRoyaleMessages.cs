/*
 * Shows battle royale announcements one at a time as a pop-in, hold and pop-out scale animation.
 * Static events from BattleRoyale and TankPlayerController feed it: state changes queue starting
 * and started texts, and team win or elimination events queue won or lost texts when the team is
 * the local player's. ProcessNextMessage starts a message only when no tween is running. The hide
 * completion calls it again, so queued messages play in arrival order. The object is active only
 * while a message is on screen.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities.Audio;
using Utilities.Singletons;

namespace Game.UI.HUD
{
    [RequireComponent(typeof(RectTransform))]
    public class BattleRoyaleMessages : UIBehaviour, ILocalizedObject
    {
        [Header("UI Settings")]
        public TextMeshProUGUI messageText;
        public LocalizedString wonText;
        public LocalizedString lostText;
        public LocalizedString startingText;
        public LocalizedString startedText;
        public LocalizedString finishedText;

        [Header("Audio Settings")]
        public GlobalAudioSourceSettings wonAudioSource;
        public GlobalAudioSourceSettings lostAudioSource;
        public GlobalAudioSourceSettings startingAudioSource;
        public GlobalAudioSourceSettings startedAudioSource;
        public GlobalAudioSourceSettings finishedAudioSource;

        /// <summary>
        /// True while either the show tween or the hide tween of the current message is running.
        /// </summary>
        public bool showingKillMessage => _tweenReference.active;

        protected RectTransform _rectTransform;
        /// <summary>
        /// FIFO queue of texts waiting to be shown. The first entry is taken next.
        /// </summary>
        protected List<string> _messages;
        protected Tweening.TweenReference _tweenReference;
        /// <summary>
        /// The latest controller reported by the added event, and null after any removal. Team
        /// messages need it to find the local player's team.
        /// </summary>
        protected TankPlayerController _controller;

        protected override void Awake()
        {
            base.Awake();
            _rectTransform = GetComponent<RectTransform>();
            _messages = new List<string>(5);
            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;
            BattleRoyale.onStateChanged += OnStateChanged;
            BattleRoyale.onTeamWon += OnTeamWon;
            BattleRoyale.onTeamEliminated += OnTeamEliminated;
            // The object starts hidden. The static subscriptions above stay registered while it is
            // inactive, so events still queue messages, and Show reactivates it.
            gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;
            BattleRoyale.onStateChanged -= OnStateChanged;
            BattleRoyale.onTeamWon -= OnTeamWon;
            BattleRoyale.onTeamEliminated -= OnTeamEliminated;
        }

        public void LogTerms(Dictionary<string, string> terms)
        {
            wonText.LogTerms(terms);
            lostText.LogTerms(terms);
            startingText.LogTerms(terms);
            startedText.LogTerms(terms);
            finishedText.LogTerms(terms);
        }

        protected void OnControllerAdded(TankPlayerController controller)
        {
            _controller = controller;
        }

        protected void OnControllerRemoved(TankPlayerController controller)
        {
            _controller = null;
        }

        /// <summary>
        /// Only the Starting and Running match states produce a message. Every other state returns
        /// before the queue is touched.
        /// </summary>
        protected void OnStateChanged()
        {
            switch (BattleRoyale.state)
            {
                case BattleRoyaleState.Starting:
                    _messages.Add(startingText.text);
                    break;

                case BattleRoyaleState.Running:
                    _messages.Add(startedText.text);
                    break;

                default:
                    return;
            }

            ProcessNextMessage();
        }

        protected void OnTeamWon(TankPlayerTeam.TankPlayerTeamReference team)
        {
            // Another team's win, or no known controller, adds nothing.
            if (_controller != null && _controller.player.team == team)
            {
                _messages.Add(wonText.text);
                ProcessNextMessage();
            }
        }

        protected void OnTeamEliminated(TankPlayerTeam.TankPlayerTeamReference team, int place)
        {
            if (_controller != null && _controller.player.team == team)
            {
                _messages.Add(lostText.text);
                ProcessNextMessage();
            }
        }

        protected void ProcessNextMessage()
        {
            // While a message is animating, the new one stays queued. OnHide calls back here once
            // the current one is gone.
            if (_tweenReference.active)
                return;

            if (_messages.Count > 0)
            {
                var newMessage = _messages[0];
                // Removing index 0 keeps the queue in arrival order.
                _messages.RemoveAt(0);
                Show(newMessage);
            }
        }

        protected void Show(string message)
        {
            messageText.text = message;
            gameObject.SetActive(true);
            _rectTransform.localScale = Vector3.zero;
            // Scales from zero to full over 0.2 s after a 1 s delay, then OnShow starts the hide.
            _tweenReference = SingletonMonoBehaviour<Tweening>.instance.ScaleTo(_rectTransform, 0.2f, Vector3.one, 1.0f, TweenEasing.Back.EaseOut).SetCompletionHandler(OnShow).GetReference();
        }

        protected void OnShow()
        {
            // Holds for 3.5 s, then shrinks back to zero over 0.2 s; the whole message lasts about
            // 4.9 seconds.
            _tweenReference = SingletonMonoBehaviour<Tweening>.instance.ScaleTo(_rectTransform, 0.2f, Vector3.zero, 3.5f, TweenEasing.Quadratic.EaseIn).SetCompletionHandler(OnHide).GetReference();
        }

        /// <summary>
        /// Hiding before processing lets Show reactivate the object and restart from zero scale for
        /// the next message.
        /// </summary>
        protected void OnHide()
        {
            gameObject.SetActive(false);
            ProcessNextMessage();
        }
    }
}
