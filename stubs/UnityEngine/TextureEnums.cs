// Stand-in for the texture enums of UnityEngine (TextureFormat, RenderTextureFormat) (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }
}
