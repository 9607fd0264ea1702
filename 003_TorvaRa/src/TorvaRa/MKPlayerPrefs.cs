using System;
using System.Collections.Generic;
using TorvaRa.Networking.UserData;
using UnityEngine.Events;

namespace TorvaRa
{
    /// <summary>
    /// The game's preferences. Every key is kept in MKUserData, so it is saved to the server with
    /// the rest of the user data.
    /// </summary>
    public static class MKPlayerPrefs
    {
        /// <summary>
        /// Loads the user data store before the first read.
        /// </summary>
        public static void Init()
        {
            MKUserData.State state = MKUserData.CurrentState;
        }

        public static bool HasKey(string key)
        {
            return MKUserData.HasKey(key) || UnityEngine.PlayerPrefs.HasKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return MKUserData.GetInt(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            MKUserData.SetInt(key, value);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return MKUserData.GetFloat(key, defaultValue);
        }

        public static void SetFloat(string key, float value)
        {
            MKUserData.SetFloat(key, value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return MKUserData.GetString(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            MKUserData.SetString(key, value);
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            return MKUserData.GetBool(key, defaultValue);
        }

        public static void SetBool(string key, bool value)
        {
            MKUserData.SetBool(key, value);
        }

        public static DateTime GetDate(string key, DateTime defaultValue)
        {
            return MKUserData.GetDateTime(key, defaultValue);
        }

        public static void SetDate(string key, DateTime value)
        {
            MKUserData.SetDateTime(key, value);
        }

        public static void DeleteKey(string key)
        {
            MKUserData.DeleteKey(key);
        }

        /// <summary>
        /// Writes the changed values to disk; the server save is MKUserData.SaveToServer's.
        /// </summary>
        public static void Save(bool force)
        {
            MKUserData.Save();
        }

        /// <summary>
        /// Deletes every preference, the untracked ones too.
        /// </summary>
        public static void ClearPrefs()
        {
            MKUserData.DeleteAll(true);
        }

        public static void AddKeyChangeListener(UnityAction<List<string>> listener)
        {
            MKUserData.AddKeyChangeListener(listener);
        }
    }
}
