/*
 * Labels the results panel with the active tournament's name, refreshing only when the panel is
 * enabled and never per frame. The label is rewritten only when the name changes.
 */
using Game.TournamentComponents;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD {
  public class TournamentResults : MonoBehaviour {
    public Text tournamentName;

    protected string _tournamentName;

    protected void OnEnable() {
      Refresh();
    }

    protected void Refresh() {
      var tournament = Game.TournamentComponents.Tournament.activeTournament;
      if (tournament == null) { return; }

      if (_tournamentName != tournament.displayName) {
        _tournamentName = tournament.displayName;
        tournamentName.text = "RESULTS: " + _tournamentName;
      }
    }
  }
}
