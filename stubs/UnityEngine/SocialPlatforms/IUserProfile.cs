// Stand-in for UnityEngine.SocialPlatforms.IUserProfile (Unity engine), written from the game's calls.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }
}
