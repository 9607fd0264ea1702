// Stand-in for UnityEngine.WaitForEndOfFrame (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
