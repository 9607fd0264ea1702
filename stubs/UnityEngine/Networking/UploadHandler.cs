// Stand-in for UnityEngine.Networking.UploadHandler (Unity engine), written from the game's calls.
using System;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        internal UploadHandler()
        {
        }

        public byte[] data => m_Data;

        // Sent as the Content-Type unless the request sets that header itself.
        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }
}
