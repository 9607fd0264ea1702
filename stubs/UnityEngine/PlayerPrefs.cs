// Stand-in for UnityEngine.PlayerPrefs (Unity engine), written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    // Kept in memory and written on Save as PlayerPrefs.json under persistentDataPath, from
    // where it is read on first use.
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static readonly object prefsLock = new object();
        private static Dictionary<string, object> values;

        private sealed class StoredPrefs
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => GetString(key, string.Empty);
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);

        public static bool HasKey(string key)
        {
            lock (prefsLock)
            {
                return key != null && Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (prefsLock)
            {
                if (key != null)
                {
                    Values.Remove(key);
                }
            }
        }

        public static void DeleteAll()
        {
            lock (prefsLock)
            {
                Values.Clear();
            }
        }

        /// <summary>
        /// In this stub only this call writes the file, whereas Unity also writes prefs to disk
        /// when the application quits.
        /// </summary>
        public static void Save()
        {
            lock (prefsLock)
            {
                if (values == null)
                {
                    return;
                }
                StoredPrefs stored = new StoredPrefs();
                foreach (KeyValuePair<string, object> entry in values)
                {
                    switch (entry.Value)
                    {
                        case int i:
                            stored.ints[entry.Key] = i;
                            break;
                        case float f:
                            stored.floats[entry.Key] = f;
                            break;
                        case string s:
                            stored.strings[entry.Key] = s;
                            break;
                    }
                }
                string path = FilePath;
                string temporary = path + ".tmp";
                File.WriteAllText(temporary, JsonConvert.SerializeObject(stored, Formatting.Indented));
                File.Move(temporary, path, true);
            }
        }

        /// <summary>
        /// Not part of Unity's PlayerPrefs API: it empties the in-memory prefs and deletes the
        /// saved file at once, without waiting for Save.
        /// </summary>
        internal static void ResetAll()
        {
            lock (prefsLock)
            {
                values = new Dictionary<string, object>();
                string path = FilePath;
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = Load();
                }
                return values;
            }
        }

        private static void Set(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            lock (prefsLock)
            {
                Values[key] = value;
            }
        }

        // A key stored with another type reads as the default, as in Unity.
        private static T Get<T>(string key, T defaultValue)
        {
            lock (prefsLock)
            {
                if (key != null && Values.TryGetValue(key, out object value) && value is T typed)
                {
                    return typed;
                }
                return defaultValue;
            }
        }

        private static Dictionary<string, object> Load()
        {
            Dictionary<string, object> loaded = new Dictionary<string, object>();
            string path = FilePath;
            if (!File.Exists(path))
            {
                return loaded;
            }
            try
            {
                StoredPrefs stored = JsonConvert.DeserializeObject<StoredPrefs>(File.ReadAllText(path));
                if (stored != null)
                {
                    AddAll(loaded, stored.ints);
                    AddAll(loaded, stored.floats);
                    AddAll(loaded, stored.strings);
                }
            }
            catch (JsonException e)
            {
                Debug.LogError("PlayerPrefs file could not be read: " + e.Message);
            }
            return loaded;
        }

        private static void AddAll<T>(Dictionary<string, object> target, Dictionary<string, T> source)
        {
            if (source == null)
            {
                return;
            }
            foreach (KeyValuePair<string, T> entry in source)
            {
                target[entry.Key] = entry.Value;
            }
        }
    }
}
