// Stand-in for UnityEngine.SystemInfo (Unity engine), written from the game's calls.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        private const string DeviceIdFile = "device-id.txt";
        private static readonly object idLock = new object();

        // A GUID made once and kept under persistentDataPath, so the machine keeps its id.
        public static string deviceUniqueIdentifier
        {
            get
            {
                lock (idLock)
                {
                    string path = Path.Combine(Application.persistentDataPath, DeviceIdFile);
                    if (File.Exists(path))
                    {
                        string stored = File.ReadAllText(path).Trim();
                        if (stored.Length > 0)
                        {
                            return stored;
                        }
                    }
                    string id = Guid.NewGuid().ToString("N");
                    File.WriteAllText(path, id);
                    return id;
                }
            }
        }

        public static string deviceModel => Environment.MachineName;
        public static string processorType => ReadProcessorName() ?? RuntimeInformation.ProcessArchitecture.ToString();
        /// <summary>
        /// The memory the .NET GC may use, in MB, which a container or heap limit can set below the
        /// physical RAM that Unity reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// Fixed at zero here, as are the two below; Unity reports the graphics device's own
        /// values.
        /// </summary>
        public static int graphicsDeviceID => 0;
        public static int graphicsDeviceVendorID => 0;
        public static int graphicsMemorySize => 0;

        private static string ReadProcessorName()
        {
            try
            {
                if (File.Exists("/proc/cpuinfo"))
                {
                    foreach (string line in File.ReadLines("/proc/cpuinfo"))
                    {
                        if (line.StartsWith("model name", StringComparison.Ordinal))
                        {
                            int colon = line.IndexOf(':');
                            return colon < 0 ? null : line.Substring(colon + 1).Trim();
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return null;
        }
    }
}
