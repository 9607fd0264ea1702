// Stand-in for UnityEngine.AI.NavMeshHit (Unity engine), written from the game's calls.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }
}
