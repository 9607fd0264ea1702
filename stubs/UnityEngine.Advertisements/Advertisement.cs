// Stand-in for UnityEngine.Advertisements.Advertisement (Unity Ads): every initialised placement has an ad that plays to its end, written from the game's calls.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool isSupported
        {
            get { return true; }
        }

        public static bool isInitialized { get; private set; }

        public static bool isShowing { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = !string.IsNullOrEmpty(gameId);
        }

        public static bool IsReady(string placementId)
        {
            // Any non-empty placement is ready once initialised here; in Unity Ads a placement is
            // ready only after its ad has loaded.
            return isInitialized && !isShowing && !string.IsNullOrEmpty(placementId);
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (!IsReady(placementId))
            {
                AdRunner.Enqueue(() => Finish(showOptions, ShowResult.Failed));
                return;
            }
            isShowing = true;
            AdRunner.Enqueue(() => Finish(showOptions, ShowResult.Finished));
        }

        private static void Finish(ShowOptions showOptions, ShowResult result)
        {
            isShowing = false;
            if (showOptions != null && showOptions.resultCallback != null)
            {
                showOptions.resultCallback(result);
            }
        }

        internal static void ResetAll()
        {
            isInitialized = false;
            isShowing = false;
        }
    }
}
