// Stand-in for UnityEngine.Canvas (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float planeDistance { get; set; } = 100f;

        /// <summary>
        /// This stub does nothing; Unity makes every canvas update its content.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}
