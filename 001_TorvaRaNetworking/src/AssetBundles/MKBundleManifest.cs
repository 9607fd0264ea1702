/*
 * Defines the request for a bundle manifest and the manifest itself, which is a list of per-bundle
 * build entries plus a build version exposed through IVersioned. Lookups read the list directly.
 * Merge folds another manifest's entries into this one, updating entries with matching names and
 * appending new names.
 */
using System;
using System.Collections.Generic;

namespace TorvaRa.Networking.AssetBundles
{

    public class MKRequestBundleManifest : MKRequestBody
    {
        public string platform;

        public MKRequestBundleManifest() { }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, so platform is null
        /// either way.
        /// </summary>
        public MKRequestBundleManifest(string platform = null){
            this.platform = platform;
        }
    }

    public class MKBundleManifest : IVersioned
    {
        public struct ManifestEntry
        {
            public DateTime buildTime;
            public string bundle;
            public string hash;
            public uint crc;
        }

        public List<ManifestEntry> bundles;
        public int buildVersion;

        public int Length { get {
                if (bundles != null)
                    return bundles.Count;
                return 0;
            } }

        public ManifestEntry this[int index] {
            get {
                return bundles[index];
            }
        }

        /// <summary>
        /// The first match wins, and an unknown name returns default(ManifestEntry), whose bundle
        /// is null and crc is 0.
        /// </summary>
        public ManifestEntry this[string bundleName]{
            get{
                foreach(ManifestEntry b in bundles){
                    if (b.bundle == bundleName)
                        return b;
                }
                return default(ManifestEntry);
            }
        }

        public int Version{
            get{
                return buildVersion;
            }
        }

        public bool Contains(string bundleName){
            for(int i = 0; i < bundles.Count; i++){
                if (bundles[i].bundle == bundleName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// For example, [a crc 1] merged with [a crc 2, b crc 3] gives [a crc 2, b crc 3], and
        /// buildVersion is not changed.
        /// </summary>
        public void Merge(MKBundleManifest mergeTarget)
        {
            foreach (ManifestEntry entry in mergeTarget.bundles)
            {
                bool found = false;
                for (int i = bundles.Count - 1; i >= 0; i--)
                {
                    if (bundles[i].bundle == entry.bundle)
                    {
                        // ManifestEntry is a struct, so a copy is edited and written back while
                        // the bundle name stays the same.
                        ManifestEntry modified = bundles[i];
                        modified.crc = entry.crc;
                        modified.hash = entry.hash;
                        modified.buildTime = entry.buildTime;
                        bundles[i] = modified;
                        found = true;
                        break;
                    }
                }
                if (!found)
                    bundles.Add(entry);
            }
        }
    }
}
