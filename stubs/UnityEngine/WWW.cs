// Stand-in for UnityEngine.WWW (Unity engine), written from the game's calls.
using System.Net;

namespace UnityEngine
{
    public class WWW
    {
        private WWW()
        {
        }

        // Form-style escaping: spaces become '+', other reserved characters %xx.
        public static string EscapeURL(string s)
        {
            return s == null ? null : WebUtility.UrlEncode(s);
        }
    }
}
