// Stand-in for UnityEngine.Gizmos (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // Nothing is drawn.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
