/*
 * Logout button that logs out of Google Play when clicked in play mode. It is visible only while
 * the user is authenticated and then shows that user's name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;

namespace Game.UI
{
	public class GooglePlayLogoutButton : GooglePlayButton
	{
		public TextMeshProUGUI usernameText;

		public override void OnPointerClick(PointerEventData eventData)
		{
			base.OnPointerClick(eventData);

			if (Application.isPlaying)
			{
				Social.SocialUser.localUser.GooglePlayLogOut();
			}
		}

		protected override void OnGooglePlayGamesLoginChanged(bool loggedIn)
		{
			gameObject.SetActive(loggedIn);

			if (loggedIn)
			{
				usernameText.text = UnityEngine.Social.localUser.userName;
			}
		}
	}
}
