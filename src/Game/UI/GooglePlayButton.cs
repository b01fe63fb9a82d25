/*
 * Base button that tracks whether UnityEngine.Social's local user is authenticated. It calls
 * OnGooglePlayGamesLoginChanged once at Awake, then again only when that state has changed after a
 * login-success or reset event from the game's SocialUser. The play-mode checks stop Awake and
 * OnDestroy from touching the social user outside play mode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;

namespace Game.UI
{
	public abstract class GooglePlayButton : Button
	{
		private bool _googlePlayGamesLoggedIn;

		protected override void Awake()
		{
			base.Awake();

			if (!Application.isPlaying)
			{
				return;
			}

			Social.SocialUser.localUser.onLogInSuccess += Refresh;
			Social.SocialUser.localUser.onReset += Refresh;
			_googlePlayGamesLoggedIn = UnityEngine.Social.localUser.authenticated;
			OnGooglePlayGamesLoginChanged(_googlePlayGamesLoggedIn);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (!Application.isPlaying)
			{
				return;
			}

			Social.SocialUser.localUser.onLogInSuccess -= Refresh;
			Social.SocialUser.localUser.onReset -= Refresh;
		}

		protected void Refresh()
		{
			bool loggedIn = UnityEngine.Social.localUser.authenticated;

			// An event that leaves the authenticated state unchanged does nothing.
			if (_googlePlayGamesLoggedIn == loggedIn)
			{
				return;
			}
			_googlePlayGamesLoggedIn = loggedIn;

			OnGooglePlayGamesLoginChanged(_googlePlayGamesLoggedIn);
		}

		protected abstract void OnGooglePlayGamesLoginChanged(bool loggedIn);
	}
}
