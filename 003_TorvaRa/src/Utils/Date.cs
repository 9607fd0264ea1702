using System;
using TorvaRa.Networking;

namespace Utils
{
    public static class Date
    {
        /// <summary>
        /// The two largest units: "1d 4h", "2h 5m", "5m 3s" or "3s". Negative spans show as "0s".
        /// </summary>
        public static string TimeFormat(TimeSpan time)
        {
            if (time < TimeSpan.Zero)
            {
                time = TimeSpan.Zero;
            }

            if (time.TotalDays >= 1)
            {
                return string.Format("{0}d {1}h", (int)time.TotalDays, time.Hours);
            }
            if (time.TotalHours >= 1)
            {
                return string.Format("{0}h {1}m", time.Hours, time.Minutes);
            }
            if (time.TotalMinutes >= 1)
            {
                return string.Format("{0}m {1}s", time.Minutes, time.Seconds);
            }
            return string.Format("{0}s", time.Seconds);
        }

        /// <summary>
        /// The server's clock in local time.
        /// </summary>
        public static DateTime GetServerTime()
        {
            return MKNetTime.SyncedLocalTime;
        }

        /// <summary>
        /// True once cooldownMinutes have passed since lastTime.
        /// </summary>
        public static bool HasCooldownExpired(DateTime lastTime, int cooldownMinutes)
        {
            return (DateTime.Now - lastTime).TotalMinutes >= cooldownMinutes;
        }
    }
}
