// Stand-in hook of the Facebook SDK for tests only: nobody signs in unless a test names the account here.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FacebookTestHook
    {
        private static readonly Queue<AccessToken> approvedLogins = new Queue<AccessToken>();

        public static void ApproveNextLogin(string userId, string tokenString)
        {
            SessionHolder.Ensure();
            approvedLogins.Enqueue(new AccessToken(tokenString, userId, new string[0]));
        }

        internal static AccessToken TakeApproval()
        {
            return approvedLogins.Count > 0 ? approvedLogins.Dequeue() : null;
        }

        // Forgets the approvals and the signed-in account when the player is reset.
        private class SessionHolder : MonoBehaviour
        {
            private static SessionHolder instance;

            internal static void Ensure()
            {
                if (instance != null)
                {
                    return;
                }
                GameObject go = new GameObject("[Facebook]");
                Object.DontDestroyOnLoad(go);
                instance = go.AddComponent<SessionHolder>();
            }

            private void OnDestroy()
            {
                if (instance == this)
                {
                    instance = null;
                    approvedLogins.Clear();
                    AccessToken.CurrentAccessToken = null;
                }
            }
        }
    }
}
