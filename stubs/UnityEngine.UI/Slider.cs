// Stand-in for UnityEngine.UI.Slider (Unity UI package), written from the game's calls.
namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        private float m_MinValue;
        private float m_MaxValue = 1f;
        private float m_Value;

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; m_Value = ClampValue(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; m_Value = ClampValue(m_Value); }
        }

        public virtual float value
        {
            get { return m_Value; }
            // No change event fires here, while Unity's Slider calls onValueChanged.
            set { m_Value = ClampValue(value); }
        }

        private float ClampValue(float input)
        {
            return Mathf.Clamp(input, m_MinValue, m_MaxValue);
        }
    }
}
