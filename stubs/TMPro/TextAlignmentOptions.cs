// Stand-in for TMPro.TextAlignmentOptions (TextMeshPro package), written from the game's calls.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        Center,
        MidlineLeft
    }
}
