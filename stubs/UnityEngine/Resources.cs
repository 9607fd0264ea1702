// Stand-in for UnityEngine.Resources (Unity engine), written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // Settings assets ship as JSON files of their serialized fields in
    // <AppContext.BaseDirectory>/Resources/<path>.json (or in a Resources folder one level down,
    // as <part>/Resources/<path>.json). Art is not shipped: sprites, materials,
    // textures and sounds load as blank placeholders named after the asset. Prefabs and anything
    // else without a file load as null.
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        // Without a type nothing tells what a JSON file holds, so only text files load.
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null || systemTypeInstance == null)
            {
                return null;
            }
            string key = systemTypeInstance.FullName + ":" + path;
            if (loaded.TryGetValue(key, out Object cached) && cached != null)
            {
                return cached;
            }
            Object asset = LoadAsset(path, systemTypeInstance);
            if (asset != null)
            {
                loaded[key] = asset;
            }
            return asset;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload == null)
            {
                return;
            }
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, Object> entry in loaded)
            {
                if (ReferenceEquals(entry.Value, assetToUnload))
                {
                    keys.Add(entry.Key);
                }
            }
            foreach (string key in keys)
            {
                loaded.Remove(key);
            }
        }

        /// <summary>
        /// The returned operation is already done, whereas in Unity it finishes over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation operation = new AsyncOperation();
            operation.SetDone();
            return operation;
        }

        internal static void ResetAll()
        {
            loaded.Clear();
        }

        private static Object LoadAsset(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                string jsonPath = FindFile(path, ".json");
                if (jsonPath == null)
                {
                    return null;
                }
                ScriptableObject asset = (ScriptableObject)SerializationRules.CreateInstance(type);
                asset.name = name;
                JsonUtility.FromJsonOverwrite(File.ReadAllText(jsonPath), asset);
                Lifecycle.StartScriptableObject(asset);
                return asset;
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (string extension in new[] { ".txt", ".json", ".bytes", ".csv", ".xml" })
                {
                    string file = FindFile(path, extension);
                    if (file != null)
                    {
                        return new TextAsset(File.ReadAllBytes(file)) { name = name };
                    }
                }
                return null;
            }
            if (type == typeof(Sprite))
            {
                return Sprite.Placeholder(name);
            }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                return new Texture2D(1, 1) { name = name };
            }
            if (type == typeof(Material))
            {
                return new Material(name);
            }
            if (type == typeof(AudioClip))
            {
                return new AudioClip { name = name };
            }
            return null;
        }

        private static string FindFile(string path, string extension)
        {
            string relative = Path.Combine("Resources", path.Replace('/', Path.DirectorySeparatorChar)) + extension;
            string file = Path.Combine(AppContext.BaseDirectory, relative);
            if (File.Exists(file))
            {
                return file;
            }
            foreach (string folder in Directory.GetDirectories(AppContext.BaseDirectory))
            {
                file = Path.Combine(folder, relative);
                if (File.Exists(file))
                {
                    return file;
                }
            }
            return null;
        }
    }
}
