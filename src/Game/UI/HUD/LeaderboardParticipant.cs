/*
 * Shows one leaderboard row for a single participant: rank, name, score, icon and a row of star
 * objects. The caller passes the participant on every update. When the reference changes, every
 * field is redrawn and the font style and transparency are set. On later calls only values that
 * differ from the cached copies are rewritten, and a null participant hides the row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Game.LeaderboardComponents;

namespace Game.UI.HUD {

  public class LeaderboardParticipant : MonoBehaviour {

    public TextMeshProUGUI participantRank;
    public TextMeshProUGUI participantName;
    public TextMeshProUGUI participantScore;
    public Image participantIcon;
    /// <summary>
    /// Star objects in display order; a participant with N stars shows the first N of them.
    /// </summary>
    public GameObject[] stars;

    public CanvasGroup alphaGroup;

    // leaderboard participant currently being displayed 
    private ILeaderboardParticipant _participant;

    // track the displayed values so we can only update the display when they change
    private int _rank;
    private int _score;
    private int _stars;
    private string _name;


    #region Unity event methods
    /// <summary>
    /// The row stays hidden until UpdateParticipant receives a non-null participant.
    /// </summary>
    protected void Awake() {
      gameObject.SetActive(false);
    }

    #endregion


    #region Public methods

    /// <summary>
    /// Font style and alpha are applied only when the participant reference changes, so a new alpha
    /// for the same participant is ignored. The owning player's row is bold and fully opaque
    /// whatever alpha is passed.
    /// </summary>
    public void UpdateParticipant(ILeaderboardParticipant participant, float alpha, bool playerOwner) {
      if (_participant != participant) {
        _participant = participant;
        if (_participant != null) {
          gameObject.SetActive(true);
          UpdateRank();
          UpdateScore();
          UpdateStars();
          UpdateName(playerOwner);
          UpdateIcon();
          FontStyles fontStyle;
          if (playerOwner) {
            fontStyle = FontStyles.Bold;
            alpha = 1.0f;
          } else 
            fontStyle = FontStyles.Normal;

          participantRank.fontStyle = fontStyle;
          participantName.fontStyle = fontStyle;
          participantScore.fontStyle = fontStyle;
          alphaGroup.alpha = alpha;
        } else {
          gameObject.SetActive(false);
        }
      }
      if (_participant != null) {
        UpdateDisplayedValues(playerOwner);
      }
    }

    #endregion


    #region Private methods

    protected void UpdateDisplayedValues(bool playerOwner) {
      if (_rank != _participant.rank) {
        UpdateRank();
      }
      if (_score != _participant.score) {
        UpdateScore();
      }
      if (_stars != _participant.stars) {
        UpdateStars();
      }
      if (_name != _participant.name) {
        UpdateName(playerOwner);
      }
      if (participantIcon.sprite != _participant.icon) {
        UpdateIcon();
      }
    }

    /// <summary>
    /// Rank is stored 0-based, so rank 0 is shown as "1.".
    /// </summary>
    protected void UpdateRank() {         // 0 based
      _rank = _participant.rank;
      participantRank.text = (_rank + 1) + ".";
    }

    protected void UpdateScore() {
      _score = _participant.score;
      participantScore.text = _score.ToString();
    }

    protected void UpdateStars() {
      _stars = _participant.stars;

      for (int s = 0; s < stars.Length; s++) {
        // With 2 stars and 3 objects, indices 0 and 1 are shown and index 2 is hidden. With more
        // stars than objects, every object is shown.
        stars[s].SetActive(s < _stars);
      }
    }

    protected void UpdateName(bool playerOwner) {
      _name = _participant.name;
      participantName.text = _name;
    }

    protected void UpdateIcon() {
      participantIcon.sprite = _participant.icon;
    }

    #endregion

  }

}
