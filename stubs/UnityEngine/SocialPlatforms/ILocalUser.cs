// Stand-in for UnityEngine.SocialPlatforms.ILocalUser (Unity engine), written from the game's calls.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        IUserProfile[] friends { get; }

        void Authenticate(Action<bool> callback);
        void LoadFriends(Action<bool> callback);
    }
}
