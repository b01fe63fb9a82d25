/*
 * Shows the active tournament's name, description and remaining time, refreshing on enable and
 * every frame. The texts are rewritten only when the display name changes, while the timer updates
 * on every call.
 */
using System;
using Game.TournamentComponents;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD {
  public class TournamentActive : MonoBehaviour {
    public Text tournamentName;
    public Text tournamentDescription;
    public global::UI.DateTime tournamentTimeRemaining;
    
    protected string _tournamentName;

    protected void OnEnable() {
      Refresh();
    }

    protected void Update() {
      Refresh();
    }

    protected void Refresh() {
      var tournament = Game.TournamentComponents.Tournament.activeTournament;
      // Without an active tournament, the previous texts are left as they are.
      if (tournament == null) { return; }

      if (_tournamentName != tournament.displayName) {
        _tournamentName = tournament.displayName;
        tournamentName.text = _tournamentName;
        tournamentDescription.text = tournament.displayDescription;
      }

      tournamentTimeRemaining.UpdateTime(TimeSpan.FromSeconds(Game.TournamentComponents.Tournament.timeUntilTournamentEnds));
    }
  }
}
