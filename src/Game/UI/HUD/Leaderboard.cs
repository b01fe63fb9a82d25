/*
 * Keeps a fixed set of HUD rows in step with the first leaderboard each frame while a player
 * controller is present. Awake builds the rows from a prefab, and a settable limit decides how
 * many of them show entries. The rows above the last visible one show the top participants with
 * alpha fading toward minAlpha. The last visible row shows the local player when they rank outside
 * the shown size, and rows past the limit are cleared.
 */
using Game.LeaderboardComponents;
using Game.TankComponents;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI.HUD
{
    public class Leaderboard : UIBehaviour
    {
        public LeaderboardParticipant participantPrefab;
        public RectTransform participantsArea;
        public float maxAlpha = 1.0f;
        public float minAlpha = 0.5f;

        protected LeaderboardParticipant[] _participants;
        protected TankPlayerController _controller;
        /// <summary>
        /// Number of rows currently showing entries, never more than the rows built.
        /// </summary>
        protected int _maxLeaderboardSize;
        protected float _alphaIncrement;

        public int maxLeaderboardSize
        {
            get
            {
                return _maxLeaderboardSize;
            }
            set
            {
                // Clamped to the rows built; with 10 rows, setting 20 gives 10.
                _maxLeaderboardSize = Mathf.Min(value, _participants.Length);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (!Application.isPlaying)
            {
                return;
            }

            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;

            // Ten rows are laid out vertically once; the limit and alpha step are both derived
            // from how many are returned.
            _participants = LayoutHelper.LayoutElementsInParentVertical(participantPrefab, participantsArea, 10, false);
            _maxLeaderboardSize = _participants.Length;
            // The step spreads the fade over all rows: with 10 rows it is 1/9, so the first row
            // uses maxAlpha and the tenth uses minAlpha.
            _alphaIncrement = 1.0f / (_participants.Length - 1);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (!Application.isPlaying)
            {
                return;
            }

            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;
        }

        protected void Update()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (_controller == null)
            {
                return;
            }

            Game.LeaderboardComponents.Leaderboard leaderboard = Game.LeaderboardComponents.Leaderboard.GetLeaderboard(0);

            if (leaderboard == null)
            {
                return;
            }

            ILeaderboardParticipant yourParticipant = leaderboard.GetParticipantForPlayer(_controller.player);

            // Every visible row except the last shows the participant of the same index, marked
            // when it is the local player.
            for (int i = 0; i < _maxLeaderboardSize - 1; ++i)
            {
                // With maxAlpha 1 and minAlpha 0.5, row 3 gets Lerp(1, 0.5, 3/9), which is about
                // 0.83. The step uses the full row count, so with a smaller limit the rows above
                // the last one stay brighter.
                _participants[i].UpdateParticipant(leaderboard.topParticipants[i], Mathf.Lerp(maxAlpha, minAlpha, i * _alphaIncrement), yourParticipant == leaderboard.topParticipants[i]);
            }

            // When the local player ranks at or beyond the shown size, the last visible row is
            // given to them so they always see their own standing.
            if (yourParticipant != null && yourParticipant.rank >= _maxLeaderboardSize)
            {
                _participants[_maxLeaderboardSize - 1].UpdateParticipant(yourParticipant, Mathf.Lerp(maxAlpha, minAlpha, 1.0f), true);
            }
            else
            {
                _participants[_maxLeaderboardSize - 1].UpdateParticipant(leaderboard.topParticipants[_maxLeaderboardSize - 1], Mathf.Lerp(maxAlpha, minAlpha, 1.0f),
                    yourParticipant == leaderboard.topParticipants[_maxLeaderboardSize - 1]);
            }

            // Rows past the limit get a null participant and zero alpha.
            for (int i = _maxLeaderboardSize; i < _participants.Length; ++i)
            {
                _participants[i].UpdateParticipant(null, 0.0f, false);
            }
        }

        public void ResetMaxLeaderboardSize()
        {
            _maxLeaderboardSize = _participants.Length;
        }

        protected void OnControllerAdded(TankPlayerController controller)
        {
            _controller = controller;
        }

        protected void OnControllerRemoved(TankPlayerController controller)
        {
            // The stored controller is cleared whichever controller is removed, which stops Update
            // until another controller is added.
            _controller = null;
        }
    }
}
