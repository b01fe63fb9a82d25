/*
 * Fills one scoreboard row's rank, name and score texts for a player, and tints all three with the
 * local-player color or the default color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Deprecated {
  [RequireComponent(typeof(RectTransform))]
  public class ScoreboardPlayer : MonoBehaviour {
    public Text rankText;
    public Text nameText;
    public Text scoreText;
    public Color defaultColor;
    public Color localPlayerColor;

    protected Game.TankPlayer _player;
    protected int _playerRank;
    protected string _playerName;
    protected int _playerScore;

    public void UpdatePlayer(Game.TankPlayer player, bool localPlayer) {
      // Returns early when both the player and its name are unchanged, so texts and colors are
      // rewritten only when one of them differs. A change of localPlayer alone does not recolor
      // the row.
      if (player == _player && player.name == _playerName) {
        return;
      }

      _player = player;
      _playerName = player.name;

      rankText.text = _playerRank.ToString();
      nameText.text = _playerName;
      scoreText.text = _playerScore.ToString();

      var color = localPlayer ? localPlayerColor : defaultColor;

      rankText.color = color;
      nameText.color = color;
      scoreText.color = color;
    }
  }
}
