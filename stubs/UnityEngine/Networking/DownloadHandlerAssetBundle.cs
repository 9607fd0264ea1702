// Stand-in for UnityEngine.Networking.DownloadHandlerAssetBundle (Unity engine), written from the game's calls.
using System;

namespace UnityEngine.Networking
{
    // A downloaded bundle keeps its bytes and is remembered by Caching under its url and hash.
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly Hash128 m_Hash;
        private AssetBundle m_AssetBundle;

        /// <summary>
        /// url and crc are ignored, so no CRC check is made, unlike Unity, where a nonzero crc that
        /// does not match fails the load.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc)
        {
            m_Hash = hash;
        }

        public AssetBundle assetBundle => m_AssetBundle;

        public override byte[] data => throw new NotSupportedException("Raw data access is not supported for asset bundles");

        public override string text => throw new NotSupportedException("String access is not supported for asset bundles");

        internal override void Complete(byte[] body, bool success, string url)
        {
            if (success && body != null)
            {
                string name = url ?? string.Empty;
                int query = name.IndexOf('?');
                if (query >= 0)
                {
                    name = name.Substring(0, query);
                }
                name = name.Substring(name.LastIndexOf('/') + 1);
                m_AssetBundle = AssetBundle.FromBytes(name, body);
                Caching.MarkCached(url, m_Hash);
            }
            base.Complete(body, success, url);
        }
    }
}
