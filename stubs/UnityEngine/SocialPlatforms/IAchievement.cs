// Stand-in for UnityEngine.SocialPlatforms.IAchievement (Unity engine), written from the game's calls.
namespace UnityEngine.SocialPlatforms
{
    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
    }
}
