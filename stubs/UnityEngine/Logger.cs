// Stand-in for UnityEngine.Logger (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // The game only uses it as a field type; it writes through Debug.
    public class Logger
    {
        public void Log(LogType logType, object message)
        {
            Debug.Write(logType, message);
        }
    }
}
