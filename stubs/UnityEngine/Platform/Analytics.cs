// Stand-in for the engine's UnityEngine.Analytics: events are accepted locally, nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName) { return AnalyticsResult.Ok; }
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) { return AnalyticsResult.Ok; }
		public static AnalyticsResult FlushEvents() { return AnalyticsResult.Ok; }
	}
}
