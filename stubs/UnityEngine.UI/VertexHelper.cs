// Stand-in for UnityEngine.UI.VertexHelper (Unity UI package), written from the game's calls.
namespace UnityEngine.UI
{
    public class VertexHelper
    {
        public void Clear()
        {
        }
    }
}
