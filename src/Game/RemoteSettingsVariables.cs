/*
 * Holds the switch for interstitial ads. It is set to the default once after the first scene load,
 * then overwritten each time a Remote Settings fetch completes.
 */
using UnityEngine;

namespace Game
{
	public static class RemoteSettingsVariables
	{
		[RuntimeInitializeOnLoadMethod (RuntimeInitializeLoadType.AfterSceneLoad)]
		public static void Initialize ()
		{
			if (_initialized)
				return;

			_initialized = true;

			ShowInterstitialAds = DefaultShowInterstitialAds;
			// The handler reads the key again on every completion; when the key is absent, GetBool
			// returns the default, so the switch stays true.
			RemoteSettings.Completed += HandleRemoteSettings;
		}

		static void HandleRemoteSettings (bool wasUpdatedFromServer, bool settingsChanged, int serverResponse)
		{
			ShowInterstitialAds = RemoteSettings.GetBool ("show_interstitial_ads", DefaultShowInterstitialAds);
		}

		public static bool ShowInterstitialAds { get; private set; }

		static bool DefaultShowInterstitialAds = true;
		static bool _initialized;
	}
}
