// Stand-in for UnityEngine.AI.NavMeshObstacle (Unity engine), written from the game's calls.
namespace UnityEngine.AI
{
    public sealed class NavMeshObstacle : Behaviour
    {
    }
}
