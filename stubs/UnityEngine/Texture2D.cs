// Stand-in for UnityEngine.Texture2D (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // No pixels are decoded or rendered: only the size, the encoded image bytes given to LoadImage
    // and the pixels given to SetPixels.
    public sealed class Texture2D : Texture
    {
        internal byte[] encodedData;
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height)
        {
        }

        public Color[] GetPixels()
        {
            return pixels != null ? (Color[])pixels.Clone() : new Color[width * height];
        }

        public void SetPixels(Color[] colors)
        {
            pixels = (Color[])colors.Clone();
            encodedData = null;
        }

        // Nothing is rendered, so there is nothing to read.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }
}
