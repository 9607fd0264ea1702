// Stand-in for UnityEngine.UI.HorizontalOrVerticalLayoutGroup (Unity UI package), written from the game's calls.
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }
}
