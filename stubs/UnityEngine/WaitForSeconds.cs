// Stand-in for UnityEngine.WaitForSeconds (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // Waits in scaled game time (Time.time).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }
}
