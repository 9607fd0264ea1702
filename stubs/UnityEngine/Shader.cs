// Stand-in for UnityEngine.Shader (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private Shader()
        {
        }

        // Any shader name is found: there are no shader assets here.
        public static Shader Find(string name)
        {
            return new Shader { name = name ?? string.Empty };
        }
    }
}
