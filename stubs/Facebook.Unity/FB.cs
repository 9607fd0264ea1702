// Stand-in for Facebook.Unity.FB (Facebook SDK for Unity): initialises, signs in only an account a test approved and answers the graph with what that test named, written from the game's calls.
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

        /// <summary>
        /// Does nothing here, unlike the Facebook SDK, where this logs an app activation event.
        /// </summary>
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
            // The method and form data are ignored, so every method gets the same canned answer,
            // unlike the SDK, which sends the request as asked.
            if (callback != null)
            {
                IDictionary<string, object> answer = IsLoggedIn ? GraphAnswer(AccessToken.CurrentAccessToken.UserId, query.Split('?')[0]) : null;
                callback(answer != null ? ResultStandIn.GraphResult(answer) : ResultStandIn.ErrorResult(NotLoggedInError));
            }
        }

        // Only what a test named for the signed-in account: its first name, its friends, and no
        // picture for any profile.
        private static IDictionary<string, object> GraphAnswer(string userId, string path)
        {
            string firstName = FacebookTestHook.FirstNameOf(userId);
            List<object> friends = FacebookTestHook.FriendsOf(userId);
            if (firstName == null && friends == null)
            {
                return null;
            }
            if (path == "/me" && firstName != null)
            {
                return new Dictionary<string, object> { { "id", userId }, { "first_name", firstName } };
            }
            if (path == "/me/friends" && friends != null)
            {
                return new Dictionary<string, object> { { "data", friends } };
            }
            return path.EndsWith("/picture") ? new Dictionary<string, object>() : null;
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
                    // Always fails here, even when signed in, unlike the SDK, which asks for a
                    // fresh token.
                    callback(ResultStandIn.ErrorResult(NotLoggedInError));
                }
            }
        }
    }
}
