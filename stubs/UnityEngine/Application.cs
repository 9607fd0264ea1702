// Stand-in for UnityEngine.Application (Unity engine), written from the game's calls.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private const string DataPathVariable = "TORVARA_DATA_PATH";

        // Every Debug message, for callers (tests) that want to watch the log.
        public static event LogCallback logMessageReceived;

        // TORVARA_DATA_PATH, when set, replaces the default folder under the temp directory.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(DataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "TorvaRa", "persistent");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// These values through internetReachability are fixed, unlike Unity, where they report the
        /// actual build, device and network.
        /// </summary>
        public static string version => "1.0.0";
        public static string productName => "TorvaRa";
        public static string identifier => "com.torvara.game";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static ApplicationInstallMode installMode => ApplicationInstallMode.Unknown;
        public static ApplicationSandboxType sandboxType => ApplicationSandboxType.NotSandboxed;
        public static string installerName => string.Empty;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// This stub only logs the URL; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        // The player stops at the end of the current frame.
        public static void Quit()
        {
            StandInPlayer.RequestQuit();
        }

        internal static void RaiseLogMessage(LogType type, string condition, Exception exception)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null)
            {
                return;
            }
            string stackTrace = exception == null ? string.Empty : exception.StackTrace ?? string.Empty;
            foreach (LogCallback handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(condition, stackTrace, type);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[Exception] " + e);
                }
            }
        }
    }
}
