// Stand-in for UnityEngine.Texture2D (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // No pixels are kept: only the size and the encoded image bytes given to LoadImage.
    public sealed class Texture2D : Texture
    {
        internal byte[] encodedData;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height)
        {
        }
    }
}
