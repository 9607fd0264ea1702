/*
 * ScriptableObject analytics module, creatable from the asset menu, that forwards events to
 * MKNetAnalytics. Session start does nothing. The name-only overload routes through the details
 * overload, so both overloads share one reporting path. Each report passes a callback that
 * receives the response code from MKNetAnalytics.
 */
using TorvaRa.Networking.UserIdentification;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace TorvaRa.Networking.Analytics
{
	[CreateAssetMenu (fileName = "MKNetModule", menuName = "TorvaRa/Analytics/MKNet")]
	public class MKNetAnalyticsModule : MKAnalyticsModule
	{
        public override void InitSession ()
		{
		}

		public override void ReportEvent (string eventName)
		{
            // Passes an empty dictionary, not null, when the caller supplies no details.
            ReportEvent(eventName, new Dictionary<string, object>());
		}

        public override void ReportEvent(string eventName, Dictionary<string, object> eventDetails)
        {
            //Report Event
            MKNetAnalytics.ReportEvent(eventName, eventDetails, new MKNetAnalytics.ReportCallback((response) => {
                if (response != MKAnalyticsResponseCode.Success)
                {
                }
                
            }));
        }
    }
}
