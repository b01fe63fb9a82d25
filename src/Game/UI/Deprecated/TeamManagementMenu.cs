/*
 * Drives the team picker, which opens by itself for a controller whose player has no team. The
 * play button follows team membership, the add-team button follows the team count, and list
 * selections are forwarded to the info panel. Closing hands over to tank selection or to spawning,
 * depending on whether tank settings exist. A coroutine waits until the player's team appears in
 * the list before selecting it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Game.UI.Deprecated {
  public class TeamManagementMenu : MonoBehaviour {
    public TeamSelectionList teamSelectionList;
    public TeamInfoMenu teamInfoMenu;
    public Game.UI.TankSelectionMenu tankSelectionMenu;
    public SpawnMenu spawnMenu;
    public GameObject playButton;
    public GameObject addTeamButton;

    protected TankPlayerController _controller;

    protected void Awake() {
      TankPlayerController.onControllerAdded += OnControllerAdded;
      TankPlayerController.onControllerRemoved += OnControllerRemoved;

      TankPlayerTeam.onTeamsListChanged += OnTeamsListChanged;

      teamSelectionList.onSelectedTeamChanged += OnSelectedTeamChanged;

      gameObject.SetActive(false);
    }

    protected void OnDestroy() {
      TankPlayerController.onControllerAdded -= OnControllerAdded;
      TankPlayerController.onControllerRemoved -= OnControllerRemoved;

      TankPlayerTeam.onTeamsListChanged -= OnTeamsListChanged;

      // A destroyed Unity object compares equal to null, so this guards a teardown in which the
      // list is destroyed first.
      if (teamSelectionList != null) {
        teamSelectionList.onSelectedTeamChanged -= OnSelectedTeamChanged;
      }
    }

    public void Show() {
      _controller.player.StartViewingTeamsList();

      // The menu is activated before the coroutine below starts, because Unity cannot start a
      // coroutine on an inactive GameObject.
      gameObject.SetActive(true);

      playButton.SetActive(!_controller.player.team.isNullReference);

      if (!_controller.player.team.isNullReference) {
        StartCoroutine(DelayedSelectPlayerTeam());
      } else {
        teamSelectionList.Refresh();
      }

      // The add-team button is offered while fewer than 64 teams exist, and OnTeamsListChanged
      // keeps it current.
      addTeamButton.SetActive(TankPlayerTeam.teamsListCount < 64);
    }

    public void Hide() {
      _controller.player.StopViewingTeamsList();
      teamSelectionList.ClearSelectedTeam();

      if (_controller.player.tankSettings == null) {
        tankSelectionMenu.Show();
      } else {
        spawnMenu.Show();
      }

      gameObject.SetActive(false);
    }

    public void CreateTeam() {
      _controller.player.CreateTeam();
    }

    protected void OnControllerAdded(TankPlayerController controller) {
      controller.player.onTeamChanged += OnPlayerTeamChanged;

      _controller = controller;

      if (controller.player.team.isNullReference) {
        Show();
      }
    }

    protected void OnControllerRemoved(TankPlayerController controller) {
      controller.player.onTeamChanged -= OnPlayerTeamChanged;

      _controller = null;
    }

    protected void OnTeamsListChanged() {
      addTeamButton.SetActive(TankPlayerTeam.teamsListCount < 64);
    }

    protected void OnPlayerTeamChanged() {
      teamInfoMenu.Refresh();
      playButton.SetActive(!_controller.player.team.isNullReference);
      StartCoroutine(DelayedSelectPlayerTeam());
    }

    protected void OnSelectedTeamChanged(TankPlayerTeam.TankPlayerTeamReference team) {
      teamInfoMenu.SetTeam(team);
    }

    protected IEnumerator DelayedSelectPlayerTeam() {
      var team = _controller.player.team;

      if (team.isNullReference) {
        yield break;
      }

      // Waits one frame at a time while the list lacks the team captured at the start. The wait
      // also ends if the player's team changes or this menu is hidden. The final step then uses
      // the player's current team and assigns it only when it differs from the selected one.
      while (!teamSelectionList.TeamIsInList(team) && _controller.player.team == team && gameObject.activeSelf) {
        yield return 0;
      }

      if (_controller.player.team != teamSelectionList.selectedTeam) {
        teamSelectionList.selectedTeam = _controller.player.team;
      }
    }
  }
}
