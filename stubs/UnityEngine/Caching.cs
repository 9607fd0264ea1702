// Stand-in for UnityEngine.Caching (Unity engine), written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    // Remembers the bundles downloaded in this run, by file name (the last part of the url)
    // and version hash.
    public static class Caching
    {
        private static readonly HashSet<string> cached = new HashSet<string>();
        private static readonly object cacheLock = new object();

        public static bool IsVersionCached(string url, Hash128 hash)
        {
            lock (cacheLock)
            {
                return cached.Contains(Key(url, hash));
            }
        }

        internal static void MarkCached(string url, Hash128 hash)
        {
            lock (cacheLock)
            {
                cached.Add(Key(url, hash));
            }
        }

        internal static void ResetAll()
        {
            lock (cacheLock)
            {
                cached.Clear();
            }
        }

        private static string Key(string url, Hash128 hash)
        {
            string name = url ?? string.Empty;
            int query = name.IndexOf('?');
            if (query >= 0)
            {
                name = name.Substring(0, query);
            }
            int slash = name.LastIndexOf('/');
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
            }
            return name + "#" + hash;
        }
    }
}
