/*
 * Drives the battle royale HUD panel by polling the static BattleRoyale and PlayerCount values
 * every frame. GetCurrentState folds the match state and the local player's standing into a finer
 * local State. UpdateState runs only when that State changes: it sets the title, toggles the
 * sub-panels and the winner recap, and clears the cached values. UpdateText then runs every frame
 * but rewrites a label only when its value differs from the one cached for it. The object switches
 * itself off at Start when no battle royale is active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD
{
    public class BattleRoyaleInfo : MonoBehaviour, ILocalizedObject
    {
        [Header("Components")]
        public TextMeshProUGUI title;
        public TextMeshProUGUI titleDescription;
        public TextMeshProUGUI waitingInfo;
        public GameObject startingInfo;
        public GameObject battleRoyaleInfo;
        public TextMeshProUGUI closingTimer;
        public TextMeshProUGUI remainingTeams;
        public TextMeshProUGUI kills;
        public GameObject battleRoyaleWaitingInfo;
        public TextMeshProUGUI gameTimer;
        public TextMeshProUGUI waitingRemainingTeams;
        public GameObject recapInfo;
        public Image teamIcon;
        public TextMeshProUGUI teamName;
        public TextMeshProUGUI[] teamPlayers;

        [Header("Text")]
        public LocalizedString waitingTitle;
        public LocalizedString startingTitle;
        public LocalizedString wonTitle;
        public LocalizedString lostTitle;
        public LocalizedString waitingDescription;
        public LocalizedString startingDescriptionFormat;
        public LocalizedString lostDescriptionFormat;
        public LocalizedString wonDescription;
        public LocalizedString waitingInfoFormat;
        public LocalizedString closeTimerFormat;
        public LocalizedString closingTimerFormat;
        public LocalizedString remainingTeamsFormat;
        public LocalizedString killsFormat;
        public LocalizedString timeRemainingFormat;

        /// <summary>
        /// Local view states, finer than BattleRoyaleState: one match state can map to several of
        /// these depending on whether the local player is alive, placed or still waiting for
        /// results.
        /// </summary>
        protected enum State
        {
            WaitingOnGame,
            WaitingOnGameEnd,
            WaitingOnPlayers,
            Starting,
            Running,
            Ending,
            Won,
            Lost
        }

        /// <summary>
        /// The last value written to each label, so text is rebuilt only on change. UpdateState
        /// sets them all to -1, which no clamped countdown can equal.
        /// </summary>
        protected State _state;
        protected int _lastStartingCountdownValue;
        protected int _lastCurrentPlayers;
        protected int _lastCircleCountdownValue;
        protected int _lastRemainingTeams;
        protected int _lastKills;

        /// <summary>
        /// A disabled object gets no Update calls, so when no battle royale is active at Start the
        /// panel stays off for good unless other code turns it on.
        /// </summary>
        protected void Start()
        {
            if (!BattleRoyale.active)
            {
                gameObject.SetActive(false);
                return;
            }

            UpdateState(GetCurrentState());
            UpdateText();
        }

        /// <summary>
        /// The layout is rebuilt only on a State change. The text pass still runs every frame
        /// because countdowns and counts change without any State change.
        /// </summary>
        protected void Update()
        {
            var state = GetCurrentState();

            if (_state != state)
                UpdateState(state);

            UpdateText();
        }

        public void LogTerms(System.Collections.Generic.Dictionary<string, string> terms)
        {
            waitingTitle.LogTerms(terms);
            startingTitle.LogTerms(terms);
            wonTitle.LogTerms(terms);
            lostTitle.LogTerms(terms);
            waitingDescription.LogTerms(terms);
            startingDescriptionFormat.LogTerms(terms);
            lostDescriptionFormat.LogTerms(terms);
            wonDescription.LogTerms(terms);
            waitingInfoFormat.LogTerms(terms);
            closeTimerFormat.LogTerms(terms);
            closingTimerFormat.LogTerms(terms);
            remainingTeamsFormat.LogTerms(terms);
            killsFormat.LogTerms(terms);
        }

        /// <summary>
        /// Applies everything that depends only on the State. Starting sets no description here
        /// because UpdateText writes the live countdown into titleDescription.
        /// </summary>
        protected void UpdateState(State state)
        {
            _state = state;

            if (_state == State.Running)
                title.gameObject.SetActive(false);
            else
            {
                title.gameObject.SetActive(true);
                switch (_state)
                {
                    case State.WaitingOnGame:
                    case State.WaitingOnGameEnd:
                    case State.WaitingOnPlayers:
                    case State.Ending:
                        title.text = waitingTitle.text;
                        titleDescription.text = waitingDescription.text;
                        break;

                    case State.Starting:
                        title.text = startingTitle.text;
                        break;

                    case State.Won:
                        title.text = wonTitle.text;
                        titleDescription.text = wonDescription.text;
                        break;

                    case State.Lost:
                        title.text = lostTitle.text;
                        // The place is shown one-based. For example, localPlayerPlace 4 with 12
                        // starting teams formats as 5 and 12.
                        titleDescription.text = string.Format(lostDescriptionFormat.text, BattleRoyale.localPlayerPlace + 1, BattleRoyale.startingTeams);
                        break;
                }
            }

            startingInfo.SetActive(_state == State.Starting);
            waitingInfo.gameObject.SetActive(_state == State.WaitingOnPlayers);
            battleRoyaleInfo.SetActive(_state == State.Running);
            // WaitingOnGame and Lost share one panel, since both show the game timer and the
            // remaining team count.
            battleRoyaleWaitingInfo.SetActive(_state == State.WaitingOnGame || _state == State.Lost);

            // Ending is chosen only when results exist. Without results the state is
            // WaitingOnGameEnd, so the null check here is a second guard.
            if (_state == State.Ending && BattleRoyale.results != null)
            {
                recapInfo.SetActive(true);
                teamIcon.sprite = BattleRoyale.results.winningTeam.icon;
                teamName.text = BattleRoyale.results.winningTeam.name;

                // Rows past the winner count are hidden, and winners past the row count are not
                // listed. With 4 rows and 2 winners, rows 0 and 1 get names and rows 2 and 3 are
                // hidden.
                for (var i = 0; i < teamPlayers.Length; i++)
                {
                    if (BattleRoyale.results.winningPlayers.Count <= i)
                        teamPlayers[i].gameObject.SetActive(false);
                    else
                    {
                        teamPlayers[i].gameObject.SetActive(true);
                        teamPlayers[i].text = BattleRoyale.results.winningPlayers[i].name;
                    }
                }
            }
            else
                recapInfo.SetActive(false);

            // Clearing the caches makes the next UpdateText write every label of the newly shown
            // panel, even when a value equals one shown earlier under another State.
            _lastCircleCountdownValue = -1;
            _lastCurrentPlayers = -1;
            _lastKills = -1;
            _lastRemainingTeams = -1;
            _lastStartingCountdownValue = -1;
        }

        /// <summary>
        /// Writes only the labels of the current State's panel. WaitingOnGameEnd, Ending and Won
        /// have no per-frame text.
        /// </summary>
        protected void UpdateText()
        {
            switch (_state)
            {
                case State.Starting:
                    _lastStartingCountdownValue = UpdateCountdownText(titleDescription, startingDescriptionFormat.text, BattleRoyale.timeUntilStart, _lastStartingCountdownValue);
                    break;

                // The format gets the current player count and the number needed to start.
                case State.WaitingOnPlayers:
                    var currentPlayers = PlayerCount.players;
                    if (_lastCurrentPlayers != currentPlayers)
                    {
                        _lastCurrentPlayers = currentPlayers;
                        waitingInfo.text = string.Format(waitingInfoFormat.text, currentPlayers, BattleRoyale.playersRequiredToStart);
                    }

                    break;

                case State.Running:
                    if (_lastKills != BattleRoyale.localPlayerScore)
                    {
                        _lastKills = BattleRoyale.localPlayerScore;
                        kills.text = string.Format(killsFormat.text, _lastKills);
                    }

                    if (_lastRemainingTeams != BattleRoyale.remainingTeams)
                    {
                        _lastRemainingTeams = BattleRoyale.remainingTeams;
                        remainingTeams.text = string.Format(remainingTeamsFormat.text, _lastRemainingTeams);
                    }

                    // The closing flag picks both the format and the timer. Before closing it
                    // counts down to the start of the close, and during closing it counts down to
                    // the end of the close.
                    if (BattleRoyale.circleClosing)
                        _lastCircleCountdownValue = UpdateCountdownText(closingTimer, closingTimerFormat.text, BattleRoyale.timeUntilCircleFinishClose,
                            _lastCircleCountdownValue);
                    else
                        _lastCircleCountdownValue = UpdateCountdownText(closingTimer, closeTimerFormat.text, BattleRoyale.timeUntilCircleStartClose,
                            _lastCircleCountdownValue);

                    break;

                case State.WaitingOnGame:
                case State.Lost:
                    // This reuses the circle countdown cache for the game timer. Each State change
                    // resets that cache, so the two uses never compare against each other's
                    // values.
                    _lastCircleCountdownValue = UpdateCountdownText(gameTimer, timeRemainingFormat.text, BattleRoyale.timeUntilFinalCircleClose, _lastCircleCountdownValue);
                    if (_lastRemainingTeams != BattleRoyale.remainingTeams)
                    {
                        _lastRemainingTeams = BattleRoyale.remainingTeams;
                        waitingRemainingTeams.text = string.Format(remainingTeamsFormat.text, _lastRemainingTeams);
                    }

                    break;
            }
        }

        /// <summary>
        /// Rounds up and clamps at zero. For example, 2.3 seconds shows 3, and -0.4 shows 0. The
        /// label is written only when the whole-second value changes, and the caller stores the
        /// return value as its new cache.
        /// </summary>
        protected int UpdateCountdownText(TextMeshProUGUI text, string format, float time, int previousValue)
        {
            int value = Mathf.Max(Mathf.CeilToInt(time), 0);
            if (previousValue == value) return previousValue;
            text.text = string.Format(format, value);
            return value;
        }

        /// <summary>
        /// The Won check comes first in Ending, so a surviving local player sees Won even before
        /// results arrive. Others see WaitingOnGameEnd until results exist, then Ending.
        /// </summary>
        protected State GetCurrentState()
        {
            switch (BattleRoyale.state)
            {
                case BattleRoyaleState.Waiting:
                    return State.WaitingOnPlayers;

                case BattleRoyaleState.Starting:
                    return State.Starting;

                case BattleRoyaleState.Ending:
                    if (BattleRoyale.localPlayerAliveAndInBattleRoyale) return State.Won;
                    if (BattleRoyale.results == null) return State.WaitingOnGameEnd;
                    return State.Ending;

                // Covers every other match state. A player still in the battle royale is Running,
                // one with a place above 0 is Lost, and anyone else is WaitingOnGame.
                default:
                    if (BattleRoyale.localPlayerInBattleRoyale)
                        return State.Running;
                    else if (BattleRoyale.localPlayerPlace > 0)
                        return State.Lost;
                    return State.WaitingOnGame;
            }
        }
    }
}
