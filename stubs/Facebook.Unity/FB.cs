// Stand-in for Facebook.Unity.FB (Facebook SDK for Unity): initialises, signs in only an account a test approved, written from the game's calls.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class FB
    {
        private const string NotLoggedInError = "Not logged in.";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            AccessToken approved = FacebookTestHook.TakeApproval();
            if (approved == null)
            {
                if (callback != null)
                {
                    callback(ResultStandIn.CancelledResult());
                }
                return;
            }
            AccessToken.CurrentAccessToken = new AccessToken(approved.TokenString, approved.UserId, permissions ?? new string[0]);
            if (callback != null)
            {
                callback(ResultStandIn.LoginResult(AccessToken.CurrentAccessToken));
            }
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (callback != null)
            {
                callback(ResultStandIn.ErrorResult(NotLoggedInError));
            }
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (callback != null)
            {
                callback(ResultStandIn.CancelledResult());
            }
        }

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                if (callback != null)
                {
                    callback(ResultStandIn.ErrorResult(NotLoggedInError));
                }
            }
        }
    }
}
