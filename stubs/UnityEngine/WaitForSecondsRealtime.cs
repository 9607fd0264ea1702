// Stand-in for UnityEngine.WaitForSecondsRealtime (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // Waits in real time (Time.realtimeSinceStartup); the wait starts when it is first checked.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f)
                {
                    m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                }
                bool waiting = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!waiting)
                {
                    Reset();
                }
                return waiting;
            }
        }

        public override void Reset()
        {
            m_WaitUntilTime = -1f;
        }
    }
}
