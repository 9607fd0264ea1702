// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public bool updateWhenOffscreen { get; set; }
    }
}
