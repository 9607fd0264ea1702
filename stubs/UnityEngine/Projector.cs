// Stand-in for UnityEngine.Projector (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public sealed class Projector : Behaviour
    {
        public float nearClipPlane { get; set; } = 0.1f;
        public float farClipPlane { get; set; } = 100f;
        public int ignoreLayers { get; set; }
    }
}
