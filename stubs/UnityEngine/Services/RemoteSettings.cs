// Stand-in for the engine's remote settings service: there is no server, so Completed is raised once,
// with (wasUpdatedFromServer: false, settingsChanged: false, serverResponse: 0), at the first frame
// start after it has a subscriber, and every Get returns the default the caller gives.
using System;

namespace UnityEngine
{
	public sealed class RemoteSettings
	{
		static Action<bool, bool, int> _completed;
		static bool _raised;

		static RemoteSettings ()
		{
			StandIn.Hooks.frameStart += () =>
			{
				if (_raised || _completed == null) return;
				_raised = true;
				_completed (false, false, 0);
			};
			StandIn.Hooks.reset += () => { _completed = null; _raised = false; };
		}

		public static event Action<bool, bool, int> Completed { add { _completed += value; } remove { _completed -= value; } }

		public static bool GetBool (string key, bool defaultValue) { return defaultValue; }
		public static int GetInt (string key, int defaultValue) { return defaultValue; }
		public static float GetFloat (string key, float defaultValue) { return defaultValue; }
		public static string GetString (string key, string defaultValue) { return defaultValue; }
	}
}
