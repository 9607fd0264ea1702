// Stand-in for UnityEngine.UI.RawImage (Unity UI package), written from the game's calls.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
