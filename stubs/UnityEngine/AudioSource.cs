// Stand-in for UnityEngine.AudioSource (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // No sound is played: a source is never playing.
    public sealed class AudioSource : Behaviour
    {
        public bool isPlaying => false;
    }
}
