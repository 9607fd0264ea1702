/*
 * Keeps one deserialized IVersioned object whose JSON is stored in PlayerPrefs under a
 * caller-chosen key, plus a second key recording the app version that wrote it. Loading reads the
 * stored JSON if there is any. Caching parses first and stores only when parsing gives a non-null
 * object.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace TorvaRa.Networking
{
    internal class JsonCachable<T> where T : IVersioned
    {
        public T Data { get; private set; }
        /// <summary>
        /// -1 means nothing is loaded, so any real version compares as newer.
        /// </summary>
        public int CachedVersion { get { return Data == null ? -1 : Data.Version; } }
        public string CachedAppVersion { get { return PlayerPrefs.GetString($"{prefsKey}_AppVersion", string.Empty); } }

        private string prefsKey;

        public JsonCachable(string prefsKey)
        {
            this.prefsKey = prefsKey;
        }

        public T TryLoadFromPrefs()
        {
            string localData = PlayerPrefs.GetString(prefsKey, string.Empty);
            // A missing or empty entry leaves Data as it was, so a value loaded earlier is still
            // returned.
            if (string.IsNullOrEmpty(localData) == false)
            {
                Data = JsonConvert.DeserializeObject<T>(localData);
            }

            return Data;
        }

        public bool TryCacheToPrefs(string json)
        {
            T deserialized = JsonConvert.DeserializeObject<T>(json);
            if (deserialized != null)
            {
                Data = deserialized;
                // The raw JSON is stored, not a re-serialized Data, and the app version is written
                // next to it so callers can detect data cached by another build.
                PlayerPrefs.SetString(prefsKey, json);
                PlayerPrefs.SetString($"{prefsKey}_AppVersion", Application.version);
                PlayerPrefs.Save();
                return true;
            }

            return false;
        }
    }
}
