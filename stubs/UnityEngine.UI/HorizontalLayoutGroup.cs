// Stand-in for UnityEngine.UI.HorizontalLayoutGroup (Unity UI package), written from the game's calls.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
