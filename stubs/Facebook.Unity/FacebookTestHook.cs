// Stand-in hook of the Facebook SDK for tests only: nobody signs in unless a test names the account here.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FacebookTestHook
    {
        private static readonly Queue<AccessToken> approvedLogins = new Queue<AccessToken>();
        private static readonly Dictionary<string, string> firstNames = new Dictionary<string, string>();
        private static readonly Dictionary<string, List<object>> friendLists = new Dictionary<string, List<object>>();

        // firstName and friends (friend id to name) are what the graph answers for this account
        // once it has signed in; without them it answers as for nobody signed in.
        public static void ApproveNextLogin(string userId, string tokenString, string firstName = null, IDictionary<string, string> friends = null)
        {
            SessionHolder.Ensure();
            approvedLogins.Enqueue(new AccessToken(tokenString, userId, new string[0]));
            if (firstName != null)
            {
                firstNames[userId] = firstName;
            }
            if (friends != null)
            {
                List<object> list = new List<object>();
                foreach (KeyValuePair<string, string> friend in friends)
                {
                    list.Add(new Dictionary<string, object> { { "id", friend.Key }, { "name", friend.Value } });
                }
                friendLists[userId] = list;
            }
        }

        internal static AccessToken TakeApproval()
        {
            return approvedLogins.Count > 0 ? approvedLogins.Dequeue() : null;
        }

        internal static string FirstNameOf(string userId)
        {
            string firstName;
            return firstNames.TryGetValue(userId, out firstName) ? firstName : null;
        }

        internal static List<object> FriendsOf(string userId)
        {
            List<object> friends;
            return friendLists.TryGetValue(userId, out friends) ? friends : null;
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
                    firstNames.Clear();
                    friendLists.Clear();
                    AccessToken.CurrentAccessToken = null;
                }
            }
        }
    }
}
