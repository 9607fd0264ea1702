// Stand-in for UnityEngine.LogType (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }
}
