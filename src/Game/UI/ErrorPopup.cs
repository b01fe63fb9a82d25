/*
 * Fills in and shows an error popup, either through a direct Show call or through
 * MenuVariableUpdater.onFindMatchError. The shown flag keeps the show and hide tweens from
 * replaying.
 */
using UnityEngine;
using TMPro;

namespace Game.UI
{
	public class ErrorPopup : MonoBehaviour
	{
		public TweenVisibleBase tweenVisible;
		public TextMeshProUGUI errorMessageText;
		public TextMeshProUGUI errorDescriptionText;

		public bool shown { get; protected set; }

		protected void Awake()
		{
			MenuVariableUpdater.onFindMatchError += Show;
		}

		protected void OnDestroy()
		{
			MenuVariableUpdater.onFindMatchError -= Show;
		}

		public void Show(string errorMessage, string errorDescription)
		{
			errorMessageText.text = errorMessage;
			errorDescriptionText.text = errorDescription;

			// A second Show while the popup is visible still replaces both texts but skips the
			// show tween.
			if (shown)
			{
				return;
			}

			tweenVisible.Show();
			shown = true;
		}

		public void Hide()
		{
			if (!shown)
			{
				return;
			}

			tweenVisible.Hide();
			shown = false;
		}
	}
}
