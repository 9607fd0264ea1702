// Stand-in for UnityEngine.AssetBundle (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // A bundle downloaded here keeps its bytes; there is nothing inside to load.
    public sealed class AssetBundle : Object
    {
        private byte[] m_Bytes;

        private AssetBundle()
        {
        }

        internal byte[] Bytes => m_Bytes;

        internal static AssetBundle FromBytes(string name, byte[] bytes)
        {
            return new AssetBundle { name = name, m_Bytes = bytes };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_Bytes = null;
            isDestroyed = true;
        }
    }
}
