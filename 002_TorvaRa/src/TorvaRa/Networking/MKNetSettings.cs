/*
 * Holds the networking configuration as a ScriptableObject asset that is loaded from Resources by
 * name and cached in a static Instance. Server addresses are chosen per environment: localhost in
 * the editor when enabled, staging in the editor or debug builds, production otherwise. The other
 * fields are read-only properties used by MKNet and other modules. Platform maps the running
 * platform, or an editor-only override, to the names the backend receives.
 */
using UnityEngine;

namespace TorvaRa.Networking
{
    [CreateAssetMenu(fileName = "MKNet_Settings.asset", menuName = "TorvaRa/MKNet/Settings")]
    public class MKNetSettings : ScriptableObject
    {
        public const string RESOURCE_LOCATION = "MKNet_Settings";

        /// <summary>
        /// MKNet reads this: None sends plain UTF-8 bodies, CompressAll gzips every body, and
        /// CompressOnRelease gzips only when Debug.isDebugBuild is false.
        /// </summary>
        public enum CompressionMode
        {
            None, //no compression
                  //since Debug.isDevBuild) isn't reliable enough (project may build with "Dev Build" option deselected) we are going to use Debug.isDebugBuild for now
            CompressAll,
            CompressOnRelease,
        }

        /// <summary>
        /// Serialized separately for each server, so the API and asset-bundle servers each have
        /// their own three addresses and editor switch.
        /// </summary>
        [System.Serializable]
        private struct ServerDefinition
        {
            [Tooltip("Used on builds not marked as 'development build'")]
            [SerializeField]
            private string production;

            [Tooltip("Used on builds marked as 'develpment build' and in-editor when not using localhost.")]
            [SerializeField]
            private string staging;

            [Tooltip("Used only in-editor when useLocalInEditor option is set.")]
            [SerializeField]
            private string localhost;

            [Tooltip("Set to true to use localhost instead of staging when running in-editor.")]
            [SerializeField]
            private bool useLocalInEditor;

            public string Address
            {
                get
                {
                    // Precedence is editor with useLocalInEditor, then editor or debug build, then
                    // release player. useLocalInEditor has no effect outside the editor.
                    if (Application.isEditor && useLocalInEditor)
                    {
                        return localhost;
                    }

                    if (Application.isEditor || Debug.isDebugBuild)
                    {
                        return staging;
                    }

                    return production;
                }
            }
        }

        /// <summary>
        /// Cache filled on first access to Instance.
        /// </summary>
        private static MKNetSettings instance;

        [Header("Server URLS")]
        [Tooltip("URLs of the target server for this project.")]
        [SerializeField]
        private ServerDefinition server;

        [Tooltip("URLs of the target asset bundle server for this project.")]
        [SerializeField]
        private ServerDefinition assetBundleServer;

        [Header("Module settings")]
        [Tooltip("Frequency in seconds that MKNet will check to see if it can reach the server.")]
        [SerializeField]
        private int connectionTestFrequency;

        [Tooltip("If true, MKUserData.Set operations will not push changes to player prefs until Save is called, if false they will be pushed to player prefs imediately.")]
        [SerializeField]
        private bool deferPrefSaves;

        [Tooltip("If true, user data will load automatically whenever user id is set. If false, LoadUserData will need to be called manually.")]
        [SerializeField]
        private bool autoLoadUserData;

        [Tooltip("If true, debugPlatform will be used in requests to the server in-editor only.")]
        [SerializeField]
        private bool debugPlatformInEditor;

        [Tooltip("Debug platyform for requests in-editor when debugPlatformInEditor is set.")]
        [SerializeField]
        private RuntimePlatform debugPlatform;

        [Header("Web Request Settings")]
        [Tooltip("How many times should a request attempt to complete before reporting failure in the event of a network connection error.")]
        [SerializeField]
        private int sendAttempts = 1;

        [Tooltip("Timeout to apply to any web requests going through MKNet.")]
        [SerializeField]
        private int requestTimeoutSeconds = 10;

        [Tooltip("Controls if the traffic send through MKNet is compressed/encrypted or not.")]
        [SerializeField]
        private CompressionMode compression = CompressionMode.CompressOnRelease;

        [Tooltip("Max number of kb allowed per upload from MKUserFiles module.")]
        [SerializeField]
        private int maxUploadSizeKb = 1024;

        public static MKNetSettings Instance
        {
            get
            {
                // Requires an asset named MKNet_Settings inside a Resources folder. A failed load
                // logs an error and returns null, and because instance stays null, the next access
                // tries to load again.
                if (instance == null)
                {
                    instance = Resources.Load<MKNetSettings>(RESOURCE_LOCATION);
                    if (instance == null)
                    {
                        MKNetLog.Error("[MKNetSettings] Failed to load settings asset from resources.");
                    }
                }

                return instance;
            }
        }

        public string Server
        {
            get
            {
                return server.Address;
            }
        }

        public string AssetBundleServer
        {
            get
            {
                return assetBundleServer.Address;
            }
        }

        public int SendAttempts
        {
            get
            {
                return sendAttempts;
            }
        }

        public int RequestTimeoutSeconds
        {
            get
            {
                return requestTimeoutSeconds;
            }
        }

        public CompressionMode Compression
        {
            get
            {
                return compression;
            }
        }

        public int ConnectionTestFrequency
        {
            get
            {
                return connectionTestFrequency;
            }
        }

        public bool DeferPrefSaves
        {
            get
            {
                return deferPrefSaves;
            }
        }

        public bool AutoLoadUserData
        {
            get
            {
                return autoLoadUserData;
            }
        }

        /// <summary>
        /// Converts the inspector value in kilobytes; the default 1024 gives 1,048,576 bytes.
        /// </summary>
        public int MaxUploadSizeBytes
        {
            get
            {
                return maxUploadSizeKb * 1024;
            }
        }

        public RuntimePlatform DebugPlatform
        {
            get
            {
                return debugPlatform;
            }
        }

        public string Platform
        {
            get
            {
                // The override only applies in the editor. The Windows editor also maps to
                // StandaloneWindows. Any platform not listed here, such as a macOS editor without
                // the override, gives null.
                switch(debugPlatformInEditor && Application.isEditor ? debugPlatform : Application.platform)
                {
                    case RuntimePlatform.Android:
                        return "Android";

                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        return "StandaloneWindows";

                    case RuntimePlatform.IPhonePlayer:
                        return "iOS";

                    default:
                        return null;
                }
            }
        }

        public bool ShouldTargetStaging
        {
            get
            {
                // Uses the same test as the staging branch of ServerDefinition.Address but ignores
                // the localhost option.
                if (Application.isEditor || Debug.isDebugBuild)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
