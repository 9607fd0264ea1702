// Stand-in for UnityEngine.YieldInstruction (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
