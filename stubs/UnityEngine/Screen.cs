// Stand-in for UnityEngine.Screen (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 160f;
    }
}
