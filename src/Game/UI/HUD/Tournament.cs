/*
 * Switches the HUD between an upcoming-tournament panel, a running-tournament panel and a results
 * panel, and fills the participant slots each frame. The global tournaments-enabled flag hides or
 * restores the active children. Nothing else updates while that flag is off or while no controller
 * is registered. Participant slots show the top entries, and the last slot goes to the local
 * player when they rank outside the shown range.
 */
using System.Collections.Generic;
using UI;
using Game.TournamentComponents;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD {
  public class Tournament : UnityEngine.EventSystems.UIBehaviour {
    public TournamentNext tournamentNext;
    public TournamentActive tournamentActive;
    public TournamentResults tournamentResults;
    public TournamentParticipant[] participants;

    protected TankPlayerController _controller;

    private bool _contentVisible = true;
    private readonly List<GameObject> _hiddenContent = new List<GameObject>();

    protected override void Awake() {
      base.Awake();

      // Event wiring happens only in play mode. OnDestroy repeats the same check, so it removes
      // only what Awake added.
      if (!Application.isPlaying) { return; }

      TankPlayerController.onControllerAdded += OnControllerAdded;
      TankPlayerController.onControllerRemoved += OnControllerRemoved;
    }

    protected override void OnDestroy() {
      base.OnDestroy();

      if (!Application.isPlaying) { return; }

      TankPlayerController.onControllerAdded -= OnControllerAdded;
      TankPlayerController.onControllerRemoved -= OnControllerRemoved;
    }

    protected void Update() {
      if (!Application.isPlaying) { return; }

      // This component hides its active child objects rather than its own GameObject, and shows
      // those same ones again, so Update keeps running while the content is hidden.
      var tournamentsEnabled = Game.TournamentComponents.Tournament.tournamentsEnabled;
      // Because _contentVisible starts as true, every active child is hidden and remembered if
      // tournaments are off on the first frame. Restored children are re-activated before the
      // panel toggles below, and those toggles then correct any panel that does not match the
      // tournament state.
      if (tournamentsEnabled != _contentVisible) {
        _contentVisible = tournamentsEnabled;
        if (tournamentsEnabled) {
          foreach (var content in _hiddenContent) { content.SetActive(true); }
          _hiddenContent.Clear();
        } else {
          foreach (Transform child in transform) {
            if (child.gameObject.activeSelf) {
              _hiddenContent.Add(child.gameObject);
              child.gameObject.SetActive(false);
            }
          }
        }
      }
      if (!tournamentsEnabled || _controller == null) { return; }

      var tournament = Game.TournamentComponents.Tournament.activeTournament;
      
      if (tournament != null) {
        var finished = tournament.finished;

        // Each panel is toggled only when its active state disagrees, so the panels' OnEnable runs
        // only on real changes.
        if (tournamentActive.gameObject.activeSelf == finished) {
          tournamentActive.gameObject.SetActive(!finished);
        }
        if (tournamentResults.gameObject.activeSelf != finished) {
          tournamentResults.gameObject.SetActive(finished);
        }
        if (tournamentNext.gameObject.activeSelf) {
          tournamentNext.gameObject.SetActive(false);
        }

        var controllerParticipant = tournament.GetParticipantForPlayer(_controller.player);

        for (int participantIndex = 0; participantIndex < participants.Length - 1; participantIndex++) {
          participants[participantIndex].UpdateParticipant(tournament.topParticipants[participantIndex], controllerParticipant == tournament.topParticipants[participantIndex]);
        }

        // With 5 slots and the player at rank 9, slots 0 to 3 show the top four and slot 4 shows
        // the player highlighted. At rank 2, slot 4 shows the fifth top entry, highlighted only if
        // that entry is the player.
        if (controllerParticipant != null && controllerParticipant.rank >= participants.Length) {
          participants[participants.Length - 1].UpdateParticipant(controllerParticipant, true);
        } else {
          participants[participants.Length - 1].UpdateParticipant(tournament.topParticipants[participants.Length - 1], controllerParticipant == tournament.topParticipants[participants.Length - 1]);
        }
      } else {
        if (tournamentActive.gameObject.activeSelf) {
          tournamentActive.gameObject.SetActive(false);
        }
        if (tournamentResults.gameObject.activeSelf) {
          tournamentResults.gameObject.SetActive(false);
        }
        if (!tournamentNext.gameObject.activeSelf) {
          tournamentNext.gameObject.SetActive(true);
        }

        // With no active tournament, every slot is cleared with a null participant.
        for (int participantIndex = 0; participantIndex < participants.Length; participantIndex++) {
          participants[participantIndex].UpdateParticipant(null, false);
        }
      }
    }

    protected void OnControllerAdded(TankPlayerController controller) {
      _controller = controller;
    }

    protected void OnControllerRemoved(TankPlayerController controller) {
      _controller = null;
    }
  }
}
