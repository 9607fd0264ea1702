// Stand-in for TMPro.TextMeshProUGUI (TextMeshPro package), written from the game's calls.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
