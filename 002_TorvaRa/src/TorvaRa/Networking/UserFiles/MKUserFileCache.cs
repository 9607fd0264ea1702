/*
 * Keeps downloaded user files on disk in an MKNetCache folder under Unity's persistent data path
 * and tracks which upload version each one holds. A table maps a cache key to the upload date as
 * epoch time. The key is the owner id and name joined by an underscore, or just the name.
 * SetCacheValue writes the table to PlayerPrefs as JSON each time it runs, so the table outlives
 * the session. CacheFile writes bytes and records the version, IsVersionCached compares an item's
 * upload date with the stored value, and LoadFromCache reads the bytes back. Every disk path
 * passes through GetAbsoluteCachePath, which refuses keys that resolve outside the cache folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;

namespace TorvaRa.Networking.UserFiles
{
    public class MKUserFileCache
    {
        const string CACHE_TABLE_PREF = "MKUserFiles_CacheTable";

        static readonly string cacheDir = Path.Combine(Application.persistentDataPath, "MKNetCache"); 
        /// <summary>
        /// A missing entry means the file is not cached; a present entry holds the epoch of the
        /// cached upload.
        /// </summary>
        Dictionary<string, long> cacheTable;

        public MKUserFileCache()
        {
            if (!Directory.Exists(cacheDir))
                Directory.CreateDirectory(cacheDir);

            string cacheJsonString = PlayerPrefs.GetString(CACHE_TABLE_PREF, string.Empty);
            // A missing pref leaves cacheTable null, and so does stored JSON "null"; both are
            // replaced by an empty table below.
            if (!string.IsNullOrEmpty(cacheJsonString))
                cacheTable = JsonConvert.DeserializeObject<Dictionary<string, long>>(cacheJsonString);

            if(cacheTable == null)
                cacheTable = new Dictionary<string, long>();
        }

        public void ClearCache()
        {
            // Deletes the folder recursively, then recreates it so later writes still find the
            // directory.
            Directory.Delete(cacheDir, true);
            Directory.CreateDirectory(cacheDir);
            PlayerPrefs.DeleteKey(CACHE_TABLE_PREF);

            cacheTable = new Dictionary<string, long>();
        }

        /// <summary>
        /// Keys are matched by a prefix on the user id, so this removes only owned keys of the form
        /// id_name.
        /// </summary>
        public void ClearCache(MKIdentifier filesForUser)
        {
            List<string> expiredKeys = new List<string>();

            // Keys are gathered here and removed after the loop, because a dictionary can't be
            // changed while it is being enumerated.
            foreach(var key in cacheTable.Keys)
            {
                if (key.StartsWith(filesForUser.id))
                {
                    expiredKeys.Add(key);

                    string cachePath = GetAbsoluteCachePath(key);
                    if (cachePath != null && File.Exists(cachePath))
                        File.Delete(cachePath);
                }
            }

            // These removals change the in-memory table only; PlayerPrefs is updated at the next
            // SetCacheValue.
            foreach (var expiredKey in expiredKeys)
                cacheTable.Remove(expiredKey);
        }

        public void ClearCache(MKUserFileItem fileItem)
        {
            string cachePath = GetCachePath(fileItem);
            string absPath = GetAbsoluteCachePath(cachePath);

            if (absPath != null && File.Exists(absPath))
                File.Delete(absPath);

            // A timestamp of -1 removes the entry and commits the table.
            SetCacheValue(cachePath, -1);
        }

        internal void CacheFile(byte[] data, MKUserFileItem fileItem)
        {
            long epoch = MKNetTime.ConvertToEpoch(fileItem.uploadDate);
            string fsPath = GetCachePath(fileItem);

            string fullPath = GetAbsoluteCachePath(fsPath);
            // When a key escapes the cache folder, no file is written and no table entry is made.
            if (fullPath == null)
                return;

            // FileMode.Create overwrites any older cached copy.
            using (var fs = new FileStream(fullPath, FileMode.Create))
            {
                fs.Write(data, 0, data.Length);
                fs.Flush();
            }

            SetCacheValue(fsPath, epoch);
        }

        internal bool IsVersionCached(MKUserFileItem fileItem)
        {
            long epoch = MKNetTime.ConvertToEpoch(fileItem.uploadDate);
            string cachePath = GetCachePath(fileItem);

            // Needs an exact epoch match, so a re-uploaded file with a newer upload date counts as
            // not cached.
            return cacheTable.ContainsKey(cachePath) && cacheTable[cachePath] == epoch;
        }

        internal long GetCacheVersion(MKUserFileItem fileItem)
        {
            string cachePath = GetCachePath(fileItem);
            if (cacheTable.ContainsKey(cachePath))
                return cacheTable[cachePath];

            return -1;
        }

        internal byte[] LoadFromCache(MKUserFileItem fileItem)
        {
            string cachePath = GetAbsoluteCachePath(GetCachePath(fileItem));

            if (cachePath != null && File.Exists(cachePath))
                return File.ReadAllBytes(cachePath);

            return null;
        }

        internal string GetCachePath(MKUserFileItem fileItem)
        {
            // For example, owner id "42" and name "avatar" give "42_avatar".
            if (fileItem.owner != null)
                return string.Format("{0}_{1}", fileItem.owner.id, fileItem.name);
            else
                return fileItem.name;
        }

        string GetAbsoluteCachePath(string cachePath)
        {
            string root = Path.GetFullPath(cacheDir);
            // The trailing separator stops a sibling such as MKNetCacheOther from passing the
            // prefix test.
            string rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? root
                : root + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments, and Path.Combine returns an absolute cachePath
            // unchanged; either way a path outside the root fails the check below.
            string fullPath = Path.GetFullPath(Path.Combine(root, cachePath));

            if (!fullPath.StartsWith(rootWithSeparator, StringComparison.Ordinal))
                return null;

            return fullPath;
        }

        void SetCacheValue(string cachePath, long timestamp)
        {
            // Zero or negative removes the entry, which is how ClearCache(fileItem) drops a file.
            if (timestamp <= 0)
            {
                cacheTable.Remove(cachePath);
            }
            else
            {
                if (cacheTable.ContainsKey(cachePath))
                    cacheTable[cachePath] = timestamp;
                else
                    cacheTable.Add(cachePath, timestamp);
            }

            //always commit after set has completed
            PlayerPrefs.SetString(CACHE_TABLE_PREF, JsonConvert.SerializeObject(cacheTable));
        }
    }
}
