// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine), written from the game's calls.
namespace UnityEngine.Video
{
    // No video is decoded: the player is never prepared and never playing.
    public sealed class VideoPlayer : Behaviour
    {
        public bool isPrepared => false;
        public bool isPlaying => false;
    }
}
