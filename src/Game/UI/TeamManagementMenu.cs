/*
 * Team menu, hidden at Awake, that opens itself when a controller is added whose player has no
 * team. Each frame it passes the player's current team to the team info panel. Showing starts the
 * team list's viewing and refreshes the list if the player has no team. Hiding stops that viewing
 * and shows the spawn menu.
 */
using UnityEngine;

namespace Game.UI
{
	public class TeamManagementMenu : MonoBehaviour
	{
		public TeamSelectionList teamSelectionList;
		public SpawnMenu spawnMenu;
		public TeamInfo playerTeamInfo;

		protected TankPlayerController _controller;

		protected void Awake()
		{
			TankPlayerController.onControllerAdded += OnControllerAdded;
			TankPlayerController.onControllerRemoved += OnControllerRemoved;
			TankPlayerTeam.onTeamsListChanged += OnTeamsListChanged;

			gameObject.SetActive(false);
		}

		protected void OnDestroy()
		{
			TankPlayerController.onControllerAdded -= OnControllerAdded;
			TankPlayerController.onControllerRemoved -= OnControllerRemoved;
			TankPlayerTeam.onTeamsListChanged -= OnTeamsListChanged;
		}

		protected void Update()
		{
			if (_controller == null)
			{
				return;
			}

			playerTeamInfo.UpdateTeam(_controller.player, _controller.player.team);
		}

		public void Show()
		{
			gameObject.SetActive(true);
			teamSelectionList.Show();

			// Show needs a controller to have been added already, because it reads
			// _controller.player.
			if (_controller.player.team.isNullReference)
			{
				teamSelectionList.Refresh();
			}
		}

		public void Hide()
		{
			teamSelectionList.Hide();
			spawnMenu.Show();
			gameObject.SetActive(false);
		}

		protected void OnControllerAdded(TankPlayerController controller)
		{
			controller.player.onTeamChanged += OnPlayerTeamChanged;
			_controller = controller;

			if (controller.player.team.isNullReference)
			{
				Show();
			}
		}

		protected void OnControllerRemoved(TankPlayerController controller)
		{
			// The tracked controller is cleared whichever controller was removed.
			controller.player.onTeamChanged -= OnPlayerTeamChanged;
			_controller = null;
		}

		protected void OnTeamsListChanged()
		{
		}

		protected void OnPlayerTeamChanged()
		{
		}
	}
}
