// Stand-in for UnityEngine.SocialPlatforms.IScore (Unity engine), written from the game's calls.
namespace UnityEngine.SocialPlatforms
{
    public interface IScore
    {
        string leaderboardID { get; set; }
        long value { get; set; }
    }
}
