// Stand-in for UnityEngine.ParticleSystem (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // No particles: a system only remembers whether it was told to play.
    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
