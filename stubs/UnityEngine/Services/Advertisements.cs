// Stand-in for the Unity Ads service: no ads are ever initialised or ready, and Show does nothing (a Show
// with options reports ShowResult.Failed to its callback, as the service does for an ad that is not ready).
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isSupported { get { return false; } }
		public static bool isInitialized { get { return false; } }

		public static void Initialize (string gameId, bool testMode) { }
		public static bool IsReady () { return false; }
		public static bool IsReady (string placementId) { return false; }
		public static void Show () { }
		public static void Show (string placementId) { }
		public static void Show (string placementId, ShowOptions showOptions)
		{
			if (showOptions != null && showOptions.resultCallback != null)
				showOptions.resultCallback (ShowResult.Failed);
		}
	}
}
