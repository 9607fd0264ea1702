// Stand-in for UnityEngine.AI.NavMeshAgent (Unity engine), written from the game's calls.
namespace UnityEngine.AI
{
    // There is no navigation mesh: the agent keeps its settings and its destination but never
    // moves, so it has no path and is not on a mesh.
    public sealed class NavMeshAgent : Behaviour
    {
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public bool updateRotation { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public int avoidancePriority { get; set; } = 50;
        public float stoppingDistance { get; set; }
        public Vector3 destination { get; set; }
        public bool hasPath => false;
        public bool isOnNavMesh => false;
        public float remainingDistance => 0f;
        public Vector3 velocity => Vector3.zero;
    }
}
