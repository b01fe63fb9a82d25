/*
 * Team creation dialog, hidden at Awake, that tracks the most recently added player controller. It
 * hides itself whenever that controller's player changes team. Show resets the name field, and the
 * create action asks the player to create a team.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
	public class TeamCreationMenu : MonoBehaviour
	{
		public InputField teamName;
		public global::UI.SingleClickButton createButton;

		protected TankPlayerController _controller;

		protected void Awake()
		{
			TankPlayerController.onControllerAdded += OnControllerAdded;
			TankPlayerController.onControllerRemoved += OnControllerRemoved;

			gameObject.SetActive(false);
		}

		protected void OnDestroy()
		{
			TankPlayerController.onControllerAdded -= OnControllerAdded;
			TankPlayerController.onControllerRemoved -= OnControllerRemoved;
		}

		public void Show()
		{
			// Clearing hasBeenClicked lets the single-click button be used again each time the
			// menu opens.
			createButton.hasBeenClicked = false;
			teamName.text = "Team";
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			createButton.hasBeenClicked = false;
			gameObject.SetActive(false);
		}

		public void OnCreateClicked()
		{
			_controller.player.CreateTeam();
		}

		protected void OnControllerAdded(TankPlayerController controller)
		{
			_controller = controller;
			_controller.player.onTeamChanged += OnPlayerTeamChanged;
		}

		protected void OnControllerRemoved(TankPlayerController controller)
		{
			// Removals of other controllers are ignored, so the tracked controller keeps its
			// subscription.
			if (controller != _controller)
			{
				return;
			}
			_controller.player.onTeamChanged -= OnPlayerTeamChanged;
			_controller = null;
		}

		protected void OnPlayerTeamChanged()
		{
			Hide();
		}
	}
}
