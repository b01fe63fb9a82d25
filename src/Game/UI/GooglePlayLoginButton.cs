/*
 * Login button that starts a Google Play login when clicked in play mode and hides itself while
 * the user is authenticated.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;

namespace Game.UI
{
	public class GooglePlayLoginButton : GooglePlayButton
	{
		public override void OnPointerClick(PointerEventData eventData)
		{
			base.OnPointerClick(eventData);

			if (Application.isPlaying)
			{
				Social.SocialUser.localUser.GooglePlayLogIn();
			}
		}

		protected override void OnGooglePlayGamesLoginChanged(bool loggedIn)
		{
			gameObject.SetActive(!loggedIn);
		}
	}
}
