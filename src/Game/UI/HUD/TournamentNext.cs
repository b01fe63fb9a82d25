/*
 * Shows the next tournament prefab's name with a prefix and the time until a tournament starts,
 * refreshing on enable and every frame.
 */
using System;
using Game.TournamentComponents;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD {
  public class TournamentNext : MonoBehaviour {
    public Text tournamentName;
    public global::UI.DateTime timeUntilNextTournament;
    
    protected string _tournamentName;

    protected void OnEnable() {
      Refresh();
    }

    protected void Update() {
      Refresh();
    }

    protected void Refresh() {
      var tournament = Game.TournamentComponents.Tournament.nextTournamentPrefab;
      if (tournament == null) { return; }

      // The cached name starts as null, so the first refresh writes the label. Later refreshes
      // rewrite it only when the name changes.
      if (_tournamentName != tournament.displayName) {
        _tournamentName = tournament.displayName;
        tournamentName.text = "NEXT TOURNAMENT: " + _tournamentName;
      }

      timeUntilNextTournament.UpdateTime(TimeSpan.FromSeconds(Game.TournamentComponents.Tournament.timeUntilTournamentStarts));
    }
  }
}
