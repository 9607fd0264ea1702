// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation (Unity engine), written from the game's calls.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public UnityWebRequest webRequest { get; internal set; }
    }
}
