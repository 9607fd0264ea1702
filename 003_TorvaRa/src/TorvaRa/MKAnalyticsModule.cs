/*
 * Abstract ScriptableObject contract for analytics backends. It covers session start and event
 * reporting, with or without a details dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorvaRa
{
    public abstract class MKAnalyticsModule : ScriptableObject
    {
        public abstract void InitSession();
        public abstract void ReportEvent(string eventName);
        public abstract void ReportEvent(string eventName, Dictionary<string, object> eventDetails);
    }
}
