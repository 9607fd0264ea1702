/*
 * Keeps session, day and install counters in MKPlayerPrefs under fixed keys, and forwards XP and
 * currency gains to PlayerSession. The constructor runs StartSession, so each new instance counts
 * one more session.
 */
using System;

namespace TorvaRa
{
    /// <summary>
    /// The player's age for analytics: sessions started, distinct days played and days since
    /// install. Creating it starts a session. Session gains go to the scene's PlayerSession.
    /// </summary>
    public class SessionManager
    {
        private const string SessionCountKey = "MKAnalytics_SessionCount";
        private const string DaysPlayedKey = "MKAnalytics_DaysPlayed";
        private const string LastPlayDateKey = "MKAnalytics_LastPlayDate";
        private const string InstallDateKey = "MKAnalytics_InstallDate";

        public int RequestsSent { get; set; }

        public int SessionCount
        {
            get { return MKPlayerPrefs.GetInt(SessionCountKey, 0); }
        }

        public int DaysPlayed
        {
            get { return MKPlayerPrefs.GetInt(DaysPlayedKey, 0); }
        }

        public int RealDaysSinceInstall
        {
            // With no install date stored, the default is today, giving 0; an install on the 1st
            // read on the 4th gives 3. Days are local calendar days.
            get { return (int)(DateTime.Now.Date - MKPlayerPrefs.GetDate(InstallDateKey, DateTime.Now).Date).TotalDays; }
        }

        public SessionManager()
        {
            StartSession();
        }

        /// <summary>
        /// A day counts once, however many sessions it has.
        /// </summary>
        public void StartSession()
        {
            DateTime today = DateTime.Now.Date;
            // Only the first session ever writes the install date.
            if (!MKPlayerPrefs.HasKey(InstallDateKey))
            {
                MKPlayerPrefs.SetDate(InstallDateKey, today);
            }

            MKPlayerPrefs.SetInt(SessionCountKey, SessionCount + 1);

            // LastPlayDate defaults to DateTime.MinValue, so the first session always counts a
            // day; two sessions on one day give SessionCount 2 and DaysPlayed 1.
            if (MKPlayerPrefs.GetDate(LastPlayDateKey, DateTime.MinValue).Date != today)
            {
                MKPlayerPrefs.SetInt(DaysPlayedKey, DaysPlayed + 1);
                MKPlayerPrefs.SetDate(LastPlayDateKey, today);
            }
        }

        public void XPGained(PlayerLevel.XPSources source, int amount)
        {
            // Gains are dropped when no PlayerSession exists.
            if (PlayerSession.Instance != null)
            {
                PlayerSession.Instance.XPGained(source, amount);
            }
        }

        public void CurrencyGained(string source, int amount)
        {
            if (PlayerSession.Instance != null)
            {
                PlayerSession.Instance.CurrencyGained(source, amount);
            }
        }
    }
}
