// Stand-in for UnityEngine.WaitForFixedUpdate (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // There is no physics step here: it resumes on the next frame.
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
