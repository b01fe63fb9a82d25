/*
 * Starts hidden and shows itself when the local social user reports a failed Google Play login.
 * The player can then retry Google Play or fall back to a device login, and either choice hides
 * the menu again.
 */
using UnityEngine;

namespace Game.UI
{
	public class GooglePlayMenu : MonoBehaviour
	{
		protected void Awake()
		{
			Social.SocialUser.localUser.onGooglePlayLoginFailed += Show;

			gameObject.SetActive(false);
		}

		protected void OnDestroy()
		{
			Social.SocialUser.localUser.onGooglePlayLoginFailed -= Show;
		}

		public void OnGooglePlayClicked()
		{
			Social.SocialUser.localUser.GooglePlayLogIn();
			this.gameObject.SetActive(false);
		}

		public void OnGuestClicked()
		{
			Social.SocialUser.localUser.DeviceLogIn();
			this.gameObject.SetActive(false);
		}

		public void Show()
		{
			this.gameObject.SetActive(true);
		}
	}
}
