// Stand-in for UnityEngine.AnimatorStateInfo (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly string m_Name;
        private readonly float m_NormalizedTime;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            m_Name = name;
            m_NormalizedTime = normalizedTime;
        }

        public float normalizedTime => m_NormalizedTime;

        /// <summary>
        /// Only an exact name match counts, unlike Unity, which also accepts "Layer.State" paths.
        /// </summary>
        public bool IsName(string name) => m_Name != null && m_Name == name;
    }
}
