// Stand-in for the Facebook.Unity result objects (Facebook SDK for Unity): every answer but an approved login and the graph answers a test named is cancelled or an error, written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    internal class ResultStandIn : IGraphResult, ILoginResult, IAppRequestResult, IAccessTokenRefreshResult
    {
        private ResultStandIn(string error, bool cancelled)
        {
            Error = error;
            Cancelled = cancelled;
            ResultDictionary = new Dictionary<string, object>();
            if (error != null)
            {
                ResultDictionary["error"] = error;
            }
            if (cancelled)
            {
                ResultDictionary["cancelled"] = true;
            }
            RawResult = Facebook.MiniJSON.Json.Serialize(ResultDictionary);
        }

        private ResultStandIn(IDictionary<string, object> result)
        {
            ResultDictionary = result;
            RawResult = Facebook.MiniJSON.Json.Serialize(result);
        }

        public string Error { get; private set; }

        public IDictionary<string, object> ResultDictionary { get; private set; }

        public string RawResult { get; private set; }

        public bool Cancelled { get; private set; }

        public Texture2D Texture
        {
            // Always null here, unlike the SDK, where a graph request for a picture returns the
            // image as this texture.
            get { return null; }
        }

        internal static ResultStandIn CancelledResult()
        {
            return new ResultStandIn(null, true);
        }

        internal static ResultStandIn LoginResult(AccessToken token)
        {
            return new ResultStandIn(new Dictionary<string, object>
            {
                { "user_id", token.UserId },
                { "access_token", token.TokenString },
                { "granted_permissions", new List<string>(token.Permissions) }
            });
        }

        internal static ResultStandIn GraphResult(IDictionary<string, object> answer)
        {
            return new ResultStandIn(answer);
        }

        internal static ResultStandIn ErrorResult(string error)
        {
            return new ResultStandIn(error, false);
        }

        public override string ToString()
        {
            return RawResult;
        }
    }
}
