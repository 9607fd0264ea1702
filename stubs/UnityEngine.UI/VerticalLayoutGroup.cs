// Stand-in for UnityEngine.UI.VerticalLayoutGroup (Unity UI package), written from the game's calls.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
