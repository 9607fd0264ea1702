// Stand-in for UnityEngine.AI.NavMesh (Unity engine), written from the game's calls.
namespace UnityEngine.AI
{
    // There is no navigation mesh: sampling finds nothing.
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity) };
            return false;
        }

        // The three built-in areas; other names are unknown (-1).
        public static int GetAreaFromName(string areaName)
        {
            switch (areaName)
            {
                case "Walkable":
                    return 0;
                case "Not Walkable":
                    return 1;
                case "Jump":
                    return 2;
                default:
                    return -1;
            }
        }
    }
}
