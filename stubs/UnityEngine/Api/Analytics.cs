// Stand-in for Unity's UnityEngine.Analytics.Analytics (headless engine; see README "Stand-ins"): events are logged to the console.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        const int MaxParameters = 10;

        public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, null);

        // Rejects an unnamed event and one with more than 10 parameters, as the service does.
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            if (eventData != null && eventData.Count > MaxParameters) return AnalyticsResult.TooManyItems;
            string data = eventData == null ? "" : string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value));
            Debug.Log("[Analytics] " + customEventName + " {" + data + "}");
            return AnalyticsResult.Ok;
        }
    }
}
