using System.Collections.Generic;
using UnityEngine;

namespace TorvaRa
{
    /// <summary>
    /// Sends the game's events to the analytics modules set on the scene's analytics object.
    /// </summary>
    public class MKAnalytics : MonoBehaviour
    {
        [SerializeField] private List<MKAnalyticsModule> modules = new List<MKAnalyticsModule>();

        private static MKAnalytics instance;
        private static SessionManager sessionManager;

        /// <summary>
        /// Counts sessions and days played; created, and the session counted, on first use.
        /// </summary>
        public static SessionManager SessionManager
        {
            get
            {
                if (sessionManager == null)
                {
                    sessionManager = new SessionManager();
                }
                return sessionManager;
            }
        }

        protected virtual void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            foreach (MKAnalyticsModule module in modules)
            {
                if (module != null)
                {
                    module.InitSession();
                }
            }
        }

        /// <summary>
        /// With no analytics object in the scene the event is only logged.
        /// </summary>
        public static void ReportKittyEvent(string eventName, Dictionary<string, object> eventDetails = null)
        {
            if (instance == null)
            {
                MKLog.Log("[MKAnalytics] " + eventName);
                return;
            }

            foreach (MKAnalyticsModule module in instance.modules)
            {
                if (module == null)
                {
                    continue;
                }

                if (eventDetails == null)
                {
                    module.ReportEvent(eventName);
                }
                else
                {
                    module.ReportEvent(eventName, eventDetails);
                }
            }
        }
    }
}
