// Stand-in for TMPro.TextMeshPro (TextMeshPro package), written from the game's calls.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
