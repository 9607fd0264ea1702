// Stand-in for UnityEngine.AudioClip (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal AudioClip()
        {
        }
    }
}
