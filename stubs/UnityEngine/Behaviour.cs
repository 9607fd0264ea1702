// Stand-in for UnityEngine.Behaviour (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (this is MonoBehaviour behaviour)
                {
                    Lifecycle.Sync(behaviour);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get
            {
                if (this is MonoBehaviour behaviour)
                {
                    return behaviour.enableCalled;
                }
                return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
            }
        }

        internal void SetEnabledRaw(bool value)
        {
            m_Enabled = value;
        }
    }
}
