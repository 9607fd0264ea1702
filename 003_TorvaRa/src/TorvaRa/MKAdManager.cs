using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

namespace TorvaRa
{
    /// <summary>
    /// Rewarded videos through Unity Ads. The reward is the caller's: onSuccess runs only for an
    /// ad watched to its end.
    /// </summary>
    public static class MKAdManager
    {
        private static string gameId = "YOUR_UNITY_ADS_GAME_ID";

        public static bool AdsEnabled
        {
            get { return Advertisement.isSupported; }
        }

        /// <summary>
        /// The placement ads are shown in when the caller names none.
        /// </summary>
        public static string GetProvider()
        {
            return global::Utils.AdPlacementIds.Default;
        }

        public static bool AdAvailable(string placementId = null)
        {
            Initialize();
            return Advertisement.IsReady(string.IsNullOrEmpty(placementId) ? GetProvider() : placementId);
        }

        /// <summary>
        /// onFailure gets the reason: ads off, no ad ready, or the ad skipped or failed.
        /// </summary>
        public static void ShowAd(string placementId, Action onSuccess, Action<string> onFailure = null)
        {
            if (!AdsEnabled)
            {
                Fail(onFailure, "Ads disabled");
                return;
            }

            if (!AdAvailable(placementId))
            {
                Fail(onFailure, "No ad ready for " + placementId);
                return;
            }

            Advertisement.Show(placementId, new ShowOptions
            {
                resultCallback = result =>
                {
                    if (result != ShowResult.Finished)
                    {
                        Fail(onFailure, "Ad " + result);
                        return;
                    }

                    MKAnalytics.ReportKittyEvent("ad_complete", new Dictionary<string, object> { { "placement", placementId } });
                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                }
            });
        }

        private static void Initialize()
        {
            if (!Advertisement.isInitialized)
            {
                Advertisement.Initialize(gameId, Debug.isDebugBuild);
            }
        }

        private static void Fail(Action<string> onFailure, string message)
        {
            MKLog.Log("[MKAdManager] " + message);
            if (onFailure != null)
            {
                onFailure(message);
            }
        }
    }
}
