// Stand-in for the Google Play Games plugin (GooglePlayGames): there is no Google account on this machine, so
// signing in never succeeds (the engine stand-in's Social.localUser fails to authenticate) and no server auth
// code is ever issued.
using System;

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public bool requestServerAuthCode;
		public bool forceRefresh;
		public bool requestIdToken;
		public string[] scopes;

		public class Builder
		{
			PlayGamesClientConfiguration _configuration = new PlayGamesClientConfiguration { scopes = new string[0] };

			public Builder RequestServerAuthCode (bool forceRefresh)
			{
				_configuration.requestServerAuthCode = true;
				_configuration.forceRefresh = forceRefresh;
				return this;
			}

			public Builder RequestIdToken ()
			{
				_configuration.requestIdToken = true;
				return this;
			}

			public Builder AddOauthScope (string scope)
			{
				var scopes = _configuration.scopes;
				Array.Resize (ref scopes, scopes.Length + 1);
				scopes [scopes.Length - 1] = scope;
				_configuration.scopes = scopes;
				return this;
			}

			public PlayGamesClientConfiguration Build () { return _configuration; }
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform _instance;

		public static bool DebugLogEnabled { get; set; }
		public static PlayGamesPlatform Instance { get { return _instance ?? (_instance = new PlayGamesPlatform ()); } }

		public BasicApi.PlayGamesClientConfiguration configuration { get; private set; }

		public static void InitializeInstance (BasicApi.PlayGamesClientConfiguration configuration)
		{
			Instance.configuration = configuration;
		}

		public static PlayGamesPlatform Activate () { return Instance; }

		/// <summary>Null: nobody is signed in, so there is no code to hand to the backend.</summary>
		public string GetServerAuthCode () { return null; }

		public void GetAnotherServerAuthCode (bool reAuthenticateIfNeeded, Action<string> callback)
		{
			if (callback != null)
				callback (null);
		}

		public void SignOut () { }
	}
}
