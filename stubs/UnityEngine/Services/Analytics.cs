// Stand-in for the engine's analytics service: each custom event is written to the log (Debug.Log);
// nothing is sent anywhere.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok = 0 }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent (string customEventName) { return CustomEvent (customEventName, null); }

		public static AnalyticsResult CustomEvent (string customEventName, IDictionary<string, object> eventData)
		{
			string data = eventData == null ? "" : " {" + string.Join (", ", eventData.Select (p => p.Key + ": " + p.Value)) + "}";
			Debug.Log ("Analytics event " + customEventName + data);
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult FlushEvents () { return AnalyticsResult.Ok; }
	}
}
