/*
 * In-game confirm popup that either self-destructs the player's tank or returns to the menu. The
 * choice depends on whether the tracked controller has a tank when the popup is shown. It follows
 * the most recently added controller through static controller events. It frees the cursor while
 * shown and restores the lock mode it found when Hide runs. In self-destruct mode, Update closes
 * the popup once the controller or its tank is gone.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UIDesigner;

namespace Game.UI
{
	public class PopupMenu : MonoBehaviour, ILocalizedObject
	{
		[Header("References")]
		public TweenVisibleBase tweenVisible;
		public TextMeshProUGUI title;

		[Header("Text")]
		public LocalizedString selfDestructTitle;
		public LocalizedString quitToMenuTitle;

		public bool shown { get; protected set; }

		protected TankPlayerController _controller;
		protected CursorLockMode _initializedLockMode;
		/// <summary>
		/// Set in Show and kept until the next Show, so the title and the Yes action agree.
		/// </summary>
		protected bool _selfDestruct;

		protected void Awake()
		{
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
			if(_selfDestruct)
			{
				if(_controller == null || _controller.tank == null)
					Hide();
			}
		}

		/// <summary>
		/// Waits one frame after regaining focus, then frees the cursor again if the popup is
		/// shown, keeping the lock recorded by Show for Hide.
		/// </summary>
		protected IEnumerator OnApplicationFocus(bool focus)
		{
			yield return 0;

			if(focus && shown)
			{
				Cursor.lockState = CursorLockMode.None;
			}
		}

		public void Show()
		{
			// Repeated Show calls return early, so the saved lock mode is not overwritten with
			// None.
			if(shown)
				return;

			_initializedLockMode = Cursor.lockState;
			Cursor.lockState = CursorLockMode.None;

			tweenVisible.Show();
			shown = true;

			_selfDestruct = _controller != null && _controller.tank != null;
			if(_selfDestruct)
				title.text = selfDestructTitle.text;
			else
				title.text = quitToMenuTitle.text;
		}

		public void Hide()
		{
			if(!shown)
				return;

			Cursor.lockState = _initializedLockMode;

			tweenVisible.Hide();
			shown = false;
		}

		public void OnYesClicked()
		{
			if(_selfDestruct)
			{
				// The tank is checked again because it may be gone by the time Yes is clicked.
				if(_controller != null && _controller.tank != null)
					_controller.SelfDestructTank();
			}
			else
				MenuVariableUpdater.LoadMenu();

			Hide();
		}

		public void OnNoClicked()
		{
			Hide();
		}
#region ILocalizedObject
		public void LogTerms(Dictionary<string, string> terms)
		{
			selfDestructTitle.LogTerms(terms);
			quitToMenuTitle.LogTerms(terms);
		}
#endregion
#region Events
		protected void OnControllerAdded(TankPlayerController controller)
		{
			_controller = controller;
		}

		protected void OnControllerRemoved(TankPlayerController controller)
		{
			// Clears the controller whichever one was removed.
			_controller = null;
		}
#endregion
	}
}
