/*
 * Shows one tournament participant's rank, name and score in three UI text fields, and hides the
 * row until a participant is assigned. UpdateParticipant is meant to be called repeatedly. A new
 * participant refreshes every field and bolds the player's own entry, null hides the row, and the
 * same participant only rewrites fields whose cached value differs.
 */
using Game.TournamentComponents;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD
{
    public class TournamentParticipant : MonoBehaviour
    {
        public Text participantRank;
        public Text participantName;
        public Text participantScore;

        /// <summary>
        /// Cached copies of the last shown values, compared against the participant to skip
        /// redundant text writes.
        /// </summary>
        private ITournamentParticipant _participant;
        private int _rank;
        private int _score;
        private string _name;

        protected void Awake()
        {
            // Hidden from the start so an empty row never appears.
            gameObject.SetActive(false);
        }

        public void UpdateParticipant(ITournamentParticipant participant, bool playerOwner)
        {
            // Reference comparison: a different participant object triggers a full refresh even if
            // its values match.
            if (_participant != participant)
            {
                _participant = participant;
                if (_participant != null)
                {
                    gameObject.SetActive(true);
                    UpdateRank();
                    UpdateScore();
                    UpdateName(playerOwner);
                    var fontStyle = playerOwner ? FontStyle.Bold : FontStyle.Normal;

                    participantRank.fontStyle = fontStyle;
                    participantName.fontStyle = fontStyle;
                    participantScore.fontStyle = fontStyle;
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }

            if (_participant != null)
            {
                UpdateDisplayedValues(playerOwner);
            }
        }

        protected void UpdateDisplayedValues(bool playerOwner)
        {
            if (_rank != _participant.rank)
            {
                UpdateRank();
            }

            if (_score != _participant.score)
            {
                UpdateScore();
            }

            if (_name != _participant.name)
            {
                UpdateName(playerOwner);
            }
        }

        protected void UpdateRank()
        {
            _rank = _participant.rank;
            // Rank is zero-based, so rank 0 shows as "1.".
            participantRank.text = $"{(_rank + 1)}.";
        }

        protected void UpdateScore()
        {
            _score = _participant.score;
            participantScore.text = _score.ToString();
        }

        protected void UpdateName(bool playerOwner)
        {
            _name = _participant.name;
            participantName.text = _name;
        }
    }
}
