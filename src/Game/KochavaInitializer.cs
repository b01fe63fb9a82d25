/*
 * Runs once after the first scene loads, guarded by a static flag. Apart from setting that flag,
 * it does nothing yet.
 */
using UnityEngine;
using Social;
using BackendPlatform.Client;

namespace Game
{
	public static class KochavaInitializer
	{
		[RuntimeInitializeOnLoadMethod (RuntimeInitializeLoadType.AfterSceneLoad)]
		public static void Initialize ()
		{
			if (_initialized)
				return;

			_initialized = true;
		}

		static void OnSocialUserLoggedIn ()
		{
		}

		static bool _initialized = false;
		static bool _identityLinkSet = false;
	}
}
