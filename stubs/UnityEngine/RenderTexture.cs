// Stand-in for UnityEngine.RenderTexture (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // Nothing is rendered; a render texture only has a size.
    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (ReferenceEquals(active, temp))
            {
                active = null;
            }
        }
    }
}
