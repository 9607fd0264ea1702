/*
 * Sends events to Unity Analytics through Analytics.CustomEvent and logs each one. Every attempt
 * increments the shared session manager's RequestsSent, whether it succeeded or not. A non-Ok
 * result is logged as an error. Results in the reportable list also trigger a follow-up
 * event_failed event carrying the original name and result. That follow-up goes through the same
 * ReportEvent path, so it is logged and counted too.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace TorvaRa
{
	[CreateAssetMenu (fileName = "UnityModule", menuName = "TorvaRa/Analytics/Unity")]
	public class UnityAnalyticsModule : MKAnalyticsModule {

		const string FAILED_EVENT_NAME = "event_failed";
		/// <summary>
		/// Only these three results produce an event_failed report. Any other non-Ok result is just
		/// logged.
		/// </summary>
		static readonly List<AnalyticsResult> reportableFailures = new List<AnalyticsResult>
			{
				AnalyticsResult.InvalidData,
				AnalyticsResult.SizeLimitReached,
				AnalyticsResult.TooManyItems,
			};

		public override void InitSession ()
		{
		}

		public override void ReportEvent(string eventName)
		{
			MKLog.Log ("REPORTING EVENT: " + eventName);
			AnalyticsResult reportResult = Analytics.CustomEvent(eventName);
			if (reportResult != UnityEngine.Analytics.AnalyticsResult.Ok)
			{
				ReportFailedEvent(eventName, reportResult);
			}

			// Counted even when the report failed. Unlike the player-info code, this assumes
			// SessionManager is not null.
			MKAnalytics.SessionManager.RequestsSent++;
		}

		public override void ReportEvent(string eventName, Dictionary<string, object> eventDetails)
		{
			MKLog.Log ("REPORTING EVENT: " + eventName);
			AnalyticsResult reportResult = Analytics.CustomEvent (eventName, eventDetails);
			if (reportResult != UnityEngine.Analytics.AnalyticsResult.Ok)
			{
				ReportFailedEvent (eventName, reportResult);
			}

			MKAnalytics.SessionManager.RequestsSent++;
		}

		private void ReportFailedEvent(string eventName, AnalyticsResult result)
		{
			// If the event_failed report itself fails, this logs and returns instead of reporting
			// again. This limits each original event to at most one follow-up.
			if (eventName == FAILED_EVENT_NAME)
			{
				MKLog.LogError (string.Format ("Reporting of failed event also failed. {0}, result was {1}", eventName, result));
				return;
			}

			MKLog.LogError (string.Format ("Failed to report event {0}: {1}", eventName, result));
			if (reportableFailures.Contains(result))
			{
				Dictionary<string, object> reportFailureDetails = new Dictionary<string, object>
					{
						{"event_name", eventName},
						{"result", result.ToString()}
					};
				ReportEvent(FAILED_EVENT_NAME, reportFailureDetails);
			}
		}
	}
}
