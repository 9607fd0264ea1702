// Part of the Unity engine stand-in: the local user of a platform without a social service (UnityEngine.SocialPlatforms).
using System;

namespace UnityEngine.SocialPlatforms
{
    // Never signs in: every request answers false at once.
    internal sealed class LocalUser : ILocalUser
    {
        public string userName => string.Empty;
        public string id => "0";
        public bool authenticated => false;
        public IUserProfile[] friends => new IUserProfile[0];

        public void Authenticate(Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public void LoadFriends(Action<bool> callback)
        {
            callback?.Invoke(false);
        }
    }
}
