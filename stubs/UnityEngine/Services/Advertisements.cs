// Stand-in for the Unity Ads service: no ads are ever initialised or ready, and Show does nothing.
namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		public static bool isSupported { get { return false; } }
		public static bool isInitialized { get { return false; } }

		public static void Initialize (string gameId, bool testMode) { }
		public static bool IsReady () { return false; }
		public static bool IsReady (string placementId) { return false; }
		public static void Show () { }
		public static void Show (string placementId) { }
	}
}
