using System;
using UnityEngine;

namespace TorvaRa.Networking
{
    /// <summary>
    /// Use MKNetTime to ensure that your client has the correct time according to the backend.
    /// Please note that this class will only continously update only when you use the MKNet modules such as MKConnect which is required for MKNet to operate.
    /// </summary>
    public static class MKNetTime
    {
        /// <summary>
        /// All three values are kept in PlayerPrefs so that offset, last sync and the latest seen
        /// clock survive restarts.
        /// </summary>
        private const string OFFSET_PREFS_KEY = "MKNet_Time_Delta_MS";
        private const string LAST_SYNC_PREFS_KEY = "MKNet_Time_LastSync";
        private const string MOST_FUTURE_PREFS_KEY = "MKNet_Time_MostFutureTime";

        private static DateTime epochZero = new DateTime(year: 1970, month: 1, day: 1, hour: 0, minute: 0, second: 0, kind: DateTimeKind.Utc);
        private static long offsetFromServerMilliseconds = 0;
        private static bool needsCacheLoad = true;

        private static bool refreshedSinceStartOrResume = false;

        /// <summary>
        /// The default window is 86,400,000 ms, which is 24 hours.
        /// </summary>
        private static long trustworthyWindowMs = 1000 * 60 * 60 * 24; //default to 24 hrs
        private static bool timeCheatDetection = true;

        /// <summary>
        /// Toggles support for time cheat detection.
        /// If false, the methods below that would normally return false to indicate time cheating was detected, will instead always return true.
        /// </summary>
        public static bool TimeCheatDetection
        {
            get { return timeCheatDetection; }
            set { timeCheatDetection = value; }
        }

        /// <summary>
        /// Special flag that indicates we have refreshed our time offset since the start or the last
        /// resume of this application.
        /// </summary>
        public static bool RefreshedSinceStartOrResume
        {
            get { return refreshedSinceStartOrResume; }
        }

        private static long LastSyncTimestamp
        {
            get
            {
                long value = 0;
                string lastCacheString = PlayerPrefs.GetString(LAST_SYNC_PREFS_KEY, "0");
                // Returns 0 when the key is missing or unparsable, so a fresh install treats the
                // last sync as the epoch.
                long.TryParse(lastCacheString, out value);
                return value;
            }
            set
            {
                PlayerPrefs.SetString(LAST_SYNC_PREFS_KEY, value.ToString());
            }
        }

        /// <summary>
        /// Returns the current offset between client and server time in milliseconds. Defaults to 0. May be negative.
        /// </summary>
        public static long OffsetFromServerMilliseconds
        {
            get
            {
                //If we need a cache load remove this block and try to load it
                if(needsCacheLoad)
                {
                    needsCacheLoad = false;

                    string cache = PlayerPrefs.GetString(OFFSET_PREFS_KEY, "0");
                    if(long.TryParse(cache, out offsetFromServerMilliseconds) == false)
                    {
                        MKNetLog.Error($"Failed to load cached server offset, resetting to 0.");
                        offsetFromServerMilliseconds = 0;
                    }
                }

                return offsetFromServerMilliseconds;
            }
            private set
            {
                // Writes go to PlayerPrefs only when the value changes, and are not saved to disk
                // here.
                if(OffsetFromServerMilliseconds != value)
                {
                    offsetFromServerMilliseconds = value;
                    PlayerPrefs.SetString(OFFSET_PREFS_KEY, value.ToString());
                }
            }
        }

        private static DateTime MostFutureClientTime
        {
            get
            {
                // With nothing cached, this returns the current time, so the first check never
                // reports time travel.
                DateTime mostFuture = DateTime.UtcNow;

                string cached = PlayerPrefs.GetString(MOST_FUTURE_PREFS_KEY, string.Empty);
                if (string.IsNullOrEmpty(cached) == false)
                {
                    DateTime.TryParse(cached, out mostFuture);
                }

                return mostFuture;
            }
            set
            {
                // Stored with the culture-dependent DateTime.ToString and read back with
                // DateTime.TryParse, so the round trip relies on the same culture and loses
                // sub-second precision.
                PlayerPrefs.SetString(MOST_FUTURE_PREFS_KEY, value.ToString());
                PlayerPrefs.Save(); //push all the way to disk in this case
            }
        }

        public static long GetServerUTCNowTimestamp()
        {
            // Reads OffsetFromServerMilliseconds so the cached offset is loaded and applied.
            return GetLocalUTCNowTimestamp() + OffsetFromServerMilliseconds;
        }

        public static DateTime GetServerUTCNow()
        {
            return ConvertToDateTime(GetServerUTCNowTimestamp(), DateTimeKind.Utc);
        }

        /// <summary>
        /// Returns the current system time at time of call, this is a shortcut to DateTime.UtcNow.
        /// </summary>
        public static DateTime GetLocalUTCNow()
        {
            return DateTime.UtcNow;
        }

        public static long GetLocalUTCNowTimestamp()
        {
            return (long)DateTime.UtcNow.Subtract(epochZero).TotalMilliseconds;
        }

        /// <summary>
        /// Get the UTC timeof the server adjusted to local time.
        /// </summary>
        public static DateTime SyncedLocalTime
        {
            get { return GetServerUTCNow().ToLocalTime(); }
        }

        /// <summary>
        /// Converts the given time in milliseconds form epoch zero to a DateTime object
        /// </summary>
        public static DateTime ConvertToDateTime(long timestamp, DateTimeKind kind = DateTimeKind.Utc)
        {
            DateTime zero = epochZero;
            DateTime time = zero.AddMilliseconds(timestamp);
            // Rebuilds the value with the requested Kind. Precision below one millisecond is
            // dropped.
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Millisecond, kind);
        }

        /// <summary>
        /// Converts the given UTC DateTime to AN epoch time. This value will be relative to MKNet epoch, not necessarily
        /// equal to other epoch convertors.
        /// </summary>
        public static long ConvertToEpoch(DateTime dateTime)
        {
            return (long)dateTime.Subtract(epochZero).TotalMilliseconds;
        }

        /// <summary>
        /// Utility method to check if the server's current UTC time is "trustworthy", that means its been less that the specified SetTrustworthyWindow since the
        /// last time the server was contacted. If time cheat detection is disabled this always returns true.
        /// </summary>
        public static bool IsServerTimeTrustworthy()
        {
            return IsServerTimeTrustworthy(GetServerUTCNow());
        }

        /// <summary>
        /// Utility method to check if the specified UTC time is "trustworthy", that means its been less that the specified SetTrustworthyWindow since the
        /// last time the server was contacted. If time cheat detection is disabled this always returns true.
        /// </summary>
        public static bool IsServerTimeTrustworthy(DateTime future)
        {
            if (TimeCheatDetection == false)
            {
                return true;
            }

            long compareMS = ConvertToEpoch(future);
            // Trustworthy when no more than the window has passed since the last sync. For
            // example, with a 24 h window, a time 25 h after the last sync returns false.
            return compareMS - LastSyncTimestamp <= trustworthyWindowMs;
        }

        /// <summary>
        /// Set the global window of time that we can trust the UTC offset, when this is exceeded IsServerTimeTrustworthy returns false until the server is again reached.
        /// </summary>
        public static void SetTrustworthyWindow(long milliseconds)
        {
            trustworthyWindowMs = milliseconds;
        }

        /// <summary>
        /// Set the global window of time that we can trust the UTC offset, when this is exceeded IsServerTimeTrustworthy returns false until the server is again reached.
        /// </summary>
        public static void SetTrustWorthyWindow(TimeSpan timespan)
        {
            trustworthyWindowMs = (long)timespan.TotalMilliseconds;
        }

        /// <summary>
        /// Checks if the local client time is lower than the last recorded when this method was called. If and when so, that means the client
        /// may be attempting to wind back the session timer. If this occurs, we make sure to save the most recent client time only when this method is called.
        /// </summary>
        public static bool CheckClientTimeTravel()
        {
            DateTime lastSave = MostFutureClientTime;
            // The current time is always written, even when the clock went backwards, so a rewind
            // is only reported on the first check after it.
            MostFutureClientTime = DateTime.UtcNow;

            return TimeCheatDetection && DateTime.UtcNow < lastSave;
        }

        internal static void OnApplicationPaused(bool paused)
        {
            // Both pausing and resuming clear the refreshed flag. A later sync sets it again.
            refreshedSinceStartOrResume = false;

            if(paused)
            {
                MostFutureClientTime = Max(MostFutureClientTime, DateTime.UtcNow);
            }
        }

        internal static void RefreshComplete()
        {
            refreshedSinceStartOrResume = true;
        }

        internal static void SetOffsetFromRequest( long clientSendTime, MKResponseData response)
        {
            long receiveTimestamp = GetLocalUTCNowTimestamp();
            long roundTripMillis = receiveTimestamp - clientSendTime;

            //For explanation of the formula, please look up network time offset, in short
            //we attempt to log how long the DL/UL times were for our request and then cancel
            //out for when the server should have logged its response.
            OffsetFromServerMilliseconds = response.serverTimestamp - clientSendTime - roundTripMillis / 2;
            // The sync is recorded in server time, and IsServerTimeTrustworthy compares it against
            // server time.
            LastSyncTimestamp = GetServerUTCNowTimestamp();

            RefreshComplete();
        }

        internal static DateTime Min(DateTime a, DateTime b)
        {
            return a < b ? a : b;
        }

        internal static DateTime Max(DateTime a, DateTime b)
        {
            return a > b ? a : b;
        }

        /// <summary>
        /// Generates a new UTC date-time object where the resulting object has the same year, month and day, but the hours, minutes and seconds are all 0.
        /// </summary>
        public static DateTime StartOfDay(DateTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day, 0, 0, 0, time.Kind);
        }
    }
}
