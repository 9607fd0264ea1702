// Stand-in for UnityEngine.AndroidJavaClass (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }
}
