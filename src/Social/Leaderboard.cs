/*
 * Keeps one client-side copy of each configured leaderboard and refreshes them from the backend.
 * Before the first scene loads, every LeaderboardSettings asset under Resources becomes a
 * Leaderboard, in load order. A refresh runs when the local user is already logged in, and again
 * on each later login. RefreshLeaderboards sends one request per settings asset and counts the
 * replies in _refreshCount. When the last reply arrives, onLeaderboardsRefreshed fires, whether
 * that reply succeeded or failed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Social
{
	public class Leaderboard
	{
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void Initialize()
		{
			_settings = Resources.LoadAll<LeaderboardSettings>("");
			leaderboards = new List<Leaderboard>(_settings.Length);
			for (int index = 0; index < _settings.Length; index++)
			{
				leaderboards.Add(new Leaderboard(_settings[index]));
			}
			// The login event may already have fired before this runs, so a logged-in user is
			// refreshed here rather than waiting for the handler.
			if (SocialUser.localUser.loggedIn)
			{
				RefreshLeaderboards();
			}
			SocialUser.localUser.onLogInSuccess += OnSocialUserLoggedIn;
		}

		public static System.Action onLeaderboardsRefreshed;
		public static List<Leaderboard> leaderboards { get; private set; }
		private static LeaderboardSettings[] _settings;
		private static int _refreshCount;

		public static void RefreshLeaderboards()
		{
			// While replies are still outstanding, further calls are ignored. With no settings
			// assets the count stays 0, no request is sent and the event never fires.
			if (_refreshCount > 0) { return; }
			_refreshCount = _settings.Length;
			for (int index = 0; index < _settings.Length; index++)
			{
				BackendPlatform.Client.BackendClientAPI.GetLeaderboard(_settings[index].leaderboardName, _settings[index].startPosition, _settings[index].maxCount, OnLeaderboardRefreshed);
			}
		}

		private static void OnSocialUserLoggedIn() { RefreshLeaderboards(); }

		private static void OnLeaderboardRefreshed(BackendPlatform.ClientModels.GetPlayerLeaderboardResult result)
		{
			// Failed replies decrement the count too, so a batch with errors still reaches zero
			// and still raises the event.
			_refreshCount--;
			if (result.error)
			{
				if (_refreshCount<=0)
				{
					if (onLeaderboardsRefreshed != null)
					{
						onLeaderboardsRefreshed();
					}
				}
				return;
			}
			for (int index = 0; index < leaderboards.Count; index++)
			{
				// Only the first leaderboard with a matching name is updated. If two settings
				// share a name, the second one never receives data.
				if (leaderboards[index].settings.leaderboardName == result.leaderboardName)
				{
					leaderboards[index].Refresh(result);
					break;
				}
			}
			if (_refreshCount <= 0)
			{
				if (onLeaderboardsRefreshed != null)
				{
					onLeaderboardsRefreshed();
				}
			}
		}

		public LeaderboardSettings settings { get; private set; }
		public DateTime nextReset { get; private set; }
		public SocialUserLeaderboard this[int index]
		{
			get
			{
				// Out-of-range indexes return null instead of throwing.
				if (index < 0 || index >= _users.Count) { return null; }
				return _users[index];
			}
		}
		public int users { get { return _users.Count; } }
		public List<SocialUserLeaderboard> usersList { get { return _users; } }
		private List<SocialUserLeaderboard> _users;

		private Leaderboard(LeaderboardSettings settings)
		{
			this.settings = settings;
			_users = new List<SocialUserLeaderboard>();
		}

		private void Refresh(BackendPlatform.ClientModels.GetPlayerLeaderboardResult result)
		{
			nextReset = result.nextReset;
			// The whole user list is replaced, in the order the backend returned the players.
			_users.Clear();
			for (int index = 0; index < result.players.Count; index++)
			{
				_users.Add(new SocialUserLeaderboard(result.players[index]));
			}
		}
	}
}
