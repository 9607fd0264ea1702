// Stand-in for UnityEngine.Advertisements.ShowResult (Unity Ads), written from the game's calls.
namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }
}
