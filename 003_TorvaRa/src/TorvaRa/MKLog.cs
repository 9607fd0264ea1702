/*
 * Wraps Unity's Debug logging so that ordinary and formatted messages can be silenced in release
 * builds, while errors are always written.
 */
using UnityEngine;

namespace TorvaRa
{
    /// <summary>
    /// Game log. Release builds log only while enableOnRelease is set.
    /// </summary>
    public static class MKLog
    {
        public static bool enableOnRelease = true;

        private static bool Enabled
        {
            // A development build logs whatever enableOnRelease holds.
            get { return Debug.isDebugBuild || enableOnRelease; }
        }

        /// <summary>
        /// colour tints the message in the editor console.
        /// </summary>
        public static void Log(string message, string colour = null)
        {
            if (!Enabled)
            {
                return;
            }

            // The color tag is console rich text; outside the editor the message is logged
            // unchanged, so Log("hi", "red") in a player logs just "hi".
            if (!string.IsNullOrEmpty(colour) && Application.isEditor)
            {
                message = "<color=" + colour + ">" + message + "</color>";
            }
            Debug.Log(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            if (Enabled)
            {
                Debug.LogFormat(format, args);
            }
        }

        public static void LogError(string message, string colour = null)
        {
            // Errors skip the Enabled check, so they are logged even when release logging is off.
            if (!string.IsNullOrEmpty(colour) && Application.isEditor)
            {
                message = "<color=" + colour + ">" + message + "</color>";
            }
            Debug.LogError(message);
        }
    }
}
