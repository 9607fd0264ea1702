/*
 * Holds per-module logging levels in a ScriptableObject asset, loaded from Resources under
 * MKNet_LogSettings and cached in a static field. Modules such as Gifts or Events read their level
 * through a property of the shared Instance. Requests is read straight from its field. Every
 * property under Overrides returns its own LogSetting's logMode only when overrideDefault is set,
 * and DefaultLogMode otherwise. So a change to the default in the asset reaches every module not
 * marked to override.
 */
using System;
using UnityEngine;

namespace TorvaRa.Networking
{
    [CreateAssetMenu(fileName = "MKNet_LogSettings.asset", menuName = "TorvaRa/MKNet/LogSettings")]
    public class MKNetLogSettings : ScriptableObject
    {
        /// <summary>
        /// Resources.Load path without extension; the asset must sit in a Resources folder under
        /// this name, which matches the file name the create menu suggests.
        /// </summary>
        public const string RESOURCE_LOCATION = "MKNet_LogSettings";
        [Serializable]
        public class LogSetting
        {
            /// <summary>
            /// When false, logMode is ignored and the owning property falls back to DefaultLogMode.
            /// </summary>
            public bool overrideDefault;
            /// <summary>
            /// Initial value for new LogSetting instances only; the value serialized in the asset
            /// replaces it.
            /// </summary>
            public LoggingMode logMode = LoggingMode.ErrorsOnly;
        }

        private static MKNetLogSettings instance;
        /// <summary>
        /// Loads lazily on first access. If loading fails it logs an error and returns null, and
        /// since the field stays null, the load and the error repeat on each later access.
        /// </summary>
        public static MKNetLogSettings Instance {
            get {
                // Unity overloads == for its objects, so a destroyed asset also counts as null
                // here and is loaded again.
                if (instance == null) {
                    instance = Resources.Load<MKNetLogSettings>(RESOURCE_LOCATION);
                    if (instance == null) {
                        Debug.LogError("[MKNetLogSettings] Failed to load settings asset from resources."); 
                    }
                }
                return instance;
            }
        }

        [SerializeField]
        [Tooltip("Controlls the default log setting if perModuleControl is set to false.")]
        private LoggingMode defaultLogMode;
        public LoggingMode DefaultLogMode {
            get {
                return defaultLogMode;
            }
        }

        [SerializeField]
        [Tooltip("Log settings for Request/Response system.")]
        private LoggingMode requests;
        /// <summary>
        /// Requests has no override flag, so its value is used as set, whatever DefaultLogMode
        /// holds.
        /// </summary>
        public LoggingMode Requests {
            get {
                return requests;
            }
        }

        /// <summary>
        /// Header only groups the fields below in the inspector; each of them follows the
        /// override-or-default rule.
        /// </summary>
        [Header("Overrides")]
        [SerializeField]
        [Tooltip("Log settings for User Identification system.")]
        private LogSetting userID;
        public LoggingMode UserID { 
            get {
                // Example: with overrideDefault false and logMode ErrorsOnly, this returns
                // DefaultLogMode, not ErrorsOnly; set overrideDefault to true and it returns
                // ErrorsOnly.
                return userID.overrideDefault ? userID.logMode : this.DefaultLogMode;
            }
        }

        [SerializeField]
        [Tooltip("Log settings for Config system.")]
        private LogSetting config;
        public LoggingMode Config {
            get {
                return config.overrideDefault ? config.logMode : this.DefaultLogMode;
            }
        }

        [SerializeField]
        [Tooltip("Log settings for User Data system.")]
        private LogSetting userData;
        public LoggingMode UserData {
            get {
                return userData.overrideDefault ? userData.logMode : this.DefaultLogMode;
            }
        }

        [SerializeField]
        [Tooltip("Log settings for Content Codes system.")]
        private LogSetting contentCodes;
        public LoggingMode ContentCodes {
            get {
                return contentCodes.overrideDefault ? contentCodes.logMode : this.DefaultLogMode;
            }
        }

        [SerializeField]
        [Tooltip("Log settings for AssetBundles system.")]
        private LogSetting assetBundles;
        public LoggingMode AssetBundles {
            get {
                return assetBundles.overrideDefault ? assetBundles.logMode : this.DefaultLogMode;
            }
        }

        [SerializeField]
        [Tooltip("Log settings for Gifts system.")]
        private LogSetting gifts;
        public LoggingMode Gifts {
            get {
                return gifts.overrideDefault ? gifts.logMode : this.DefaultLogMode;
            }
        }

        [SerializeField]
        [Tooltip("Log settings for ABTesting system.")]
        private LogSetting abTesting;
        public LoggingMode ABTesting {
            get {
                return abTesting.overrideDefault ? abTesting.logMode : this.DefaultLogMode;
            }
        }

        [SerializeField]
        [Tooltip("Log settings for UserFiles system.")]
        private LogSetting userFiles;
        public LoggingMode UserFiles {
            get {
                return userFiles.overrideDefault ? userFiles.logMode : this.DefaultLogMode;
            }
        }
        
        [SerializeField]
        [Tooltip("Log settings for Leaderboard system.")]
        private LogSetting leaderboards;
        public LoggingMode Leaderboards {
            get {
                return leaderboards.overrideDefault ? leaderboards.logMode : this.DefaultLogMode;
            }
        }

        [SerializeField]
        [Tooltip("Log settings for Events system.")]
        private LogSetting events;
        public LoggingMode Events {
            get {
                return events.overrideDefault ? events.logMode : this.DefaultLogMode;
            }
        }

        [SerializeField]
        [Tooltip("Log settings for iap verification system.")]
        private LogSetting iapVerification;
        public LoggingMode IAPVerification {
            get {
                return iapVerification.overrideDefault ? iapVerification.logMode : this.DefaultLogMode;
            }
        }

        [SerializeField]
        [Tooltip("Log settings for team system.")]
        private LogSetting teams;
        public LoggingMode Teams {
            get {
                return teams.overrideDefault ? teams.logMode : this.DefaultLogMode;
            }
        }

        #pragma warning disable
        public UnityEngine.Logger Logger = null;
        #pragma warning restore
    }
}
