/*
 * Logs a message when W is pressed while Left Shift is held, and tracks the current player
 * controller from TankPlayerController's static added and removed events.
 */
namespace Game.UI
{
	/// <summary>
	/// Listens for input and logs an analytics write message.
	/// </summary>
	public class WriteAnalyticsListener : UnityEngine.MonoBehaviour
	{
		protected TankPlayerController _controller;

		protected void Awake()
		{
			// The static event handlers are removed again in OnDestroy, matching these
			// registrations.
			TankPlayerController.onControllerAdded += OnControllerAdded;
			TankPlayerController.onControllerRemoved += OnControllerRemoved;
		}

		protected void OnDestroy()
		{
			TankPlayerController.onControllerAdded -= OnControllerAdded;
			TankPlayerController.onControllerRemoved -= OnControllerRemoved;
		}

		protected void Update()
		{
			// GetKeyDown is true only on the press frame, while GetKey requires Shift to be held
			// at that moment.
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.W) && UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftShift))
			{
				UnityEngine.Debug.Log("Writing Analytics");
			}
		}

		protected void OnControllerAdded(TankPlayerController controller)
		{
			_controller = controller;
		}

		protected void OnControllerRemoved(TankPlayerController controller)
		{
			_controller = null;
		}
	}
}
