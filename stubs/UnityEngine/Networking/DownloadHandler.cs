// Stand-in for UnityEngine.Networking.DownloadHandler (Unity engine), written from the game's calls.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal DownloadHandler()
        {
        }

        public virtual byte[] data => GetData();

        public virtual string text
        {
            get
            {
                byte[] bytes = data;
                return bytes == null ? null : Encoding.UTF8.GetString(bytes);
            }
        }

        protected virtual byte[] GetData() => null;

        // Receives the whole response body once the request has finished.
        internal virtual void Complete(byte[] body, bool success, string url)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
