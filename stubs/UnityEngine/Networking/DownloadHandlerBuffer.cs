// Stand-in for UnityEngine.Networking.DownloadHandlerBuffer (Unity engine), written from the game's calls.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private byte[] m_Data;

        protected override byte[] GetData() => m_Data;

        internal override void Complete(byte[] body, bool success, string url)
        {
            m_Data = body;
            base.Complete(body, success, url);
        }
    }
}
