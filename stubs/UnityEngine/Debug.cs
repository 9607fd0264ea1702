// Stand-in for UnityEngine.Debug (Unity engine), written from the game's calls.
using System;

namespace UnityEngine
{
    // Messages go to the console with their level in front; errors and exceptions go to
    // standard error.
    public static class Debug
    {
        /// <summary>
        /// Fixed at true here; Unity gives false in a player built without the development option.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is dropped here and in each overload that takes one; in Unity it ties
        /// the message to that object in the editor console.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        /// <summary>
        /// Draws nothing here, unlike Unity, which shows the ray or line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f)
        {
        }

        internal static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            switch (type)
            {
                case LogType.Log:
                    Console.Out.WriteLine("[Log] " + text);
                    break;
                case LogType.Warning:
                    Console.Out.WriteLine("[Warning] " + text);
                    break;
                case LogType.Error:
                case LogType.Assert:
                    Console.Error.WriteLine("[Error] " + text);
                    break;
                default:
                    Console.Error.WriteLine("[Exception] " + text);
                    break;
            }
            Application.RaiseLogMessage(type, text, message as Exception);
        }
    }
}
