// Stand-in for TMPro.TMP_Text (TextMeshPro package), written from the game's calls.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_text = string.Empty;
        private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        private Material m_fontMaterial;
        private Material m_sharedMaterial;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public virtual Material fontMaterial
        {
            get { return m_fontMaterial; }
            set { m_fontMaterial = value; }
        }

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial; }
            set { m_sharedMaterial = value; }
        }

        public float preferredHeight
        {
            // Always 0 in this stub, unlike TextMeshPro, which measures the height of the laid-out
            // text.
            get { return 0f; }
        }
    }
}
