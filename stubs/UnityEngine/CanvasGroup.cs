// Stand-in for UnityEngine.CanvasGroup (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
