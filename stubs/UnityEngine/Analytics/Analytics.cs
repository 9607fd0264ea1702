// Stand-in for UnityEngine.Analytics.Analytics (Unity engine), written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    // Events are not sent anywhere; they are checked against the service's limits (a name, at
    // most 10 parameters) and accepted.
    public static class Analytics
    {
        private const int MaxParameters = 10;

        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return string.IsNullOrEmpty(customEventName) ? AnalyticsResult.InvalidData : AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName))
            {
                return AnalyticsResult.InvalidData;
            }
            if (eventData != null && eventData.Count > MaxParameters)
            {
                return AnalyticsResult.TooManyItems;
            }
            return AnalyticsResult.Ok;
        }
    }
}
