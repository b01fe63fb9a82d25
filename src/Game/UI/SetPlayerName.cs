/*
 * Name entry panel that fills the field from the saved player name, defaulting to "Player", and
 * reveals Next once a tank player controller is added. Next only hides the panel; the field text
 * is not saved here.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
	public class SetPlayerName : MonoBehaviour
	{
		public InputField nameField;
		public GameObject nextButton;

		protected TankPlayerController _controller;

		protected void Awake()
		{
			TankPlayerController.onControllerAdded += OnControllerAdded;
			TankPlayerController.onControllerRemoved += OnControllerRemoved;

			// Hidden until a controller is added, so the panel cannot be dismissed before then.
			nextButton.SetActive(false);
			nameField.text = PlayerPrefs.GetString("PlayerName", "Player");
		}

		protected void OnDestroy()
		{
			TankPlayerController.onControllerAdded -= OnControllerAdded;
			TankPlayerController.onControllerRemoved -= OnControllerRemoved;
		}
#region Events
		protected void OnControllerAdded(TankPlayerController controller)
		{
			_controller = controller;
			nextButton.SetActive(true);
		}

		protected void OnControllerRemoved(TankPlayerController controller)
		{
			_controller = null;
		}
#endregion
		public void OnNextButtonClicked()
		{
			gameObject.SetActive(false);
		}
	}
}
