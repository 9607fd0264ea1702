// Stand-in for TMPro.TMP_InputField (TextMeshPro package), written from the game's calls.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        private string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
