// Stand-in for UnityEngine.Material (Unity engine), written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    // Keeps the values set on it; nothing is rendered.
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Material source)
        {
            if (source != null)
            {
                shader = source.shader;
                color = source.color;
                renderQueue = source.renderQueue;
                floats = new Dictionary<string, float>(source.floats);
                name = source.name;
            }
        }

        // A material asset always has a shader.
        internal Material(string name)
        {
            this.name = name;
            shader = Shader.Find("Standard");
        }

        public Shader shader { get; set; }

        public Color color { get; set; } = Color.white;

        public int renderQueue { get; set; } = 2000;

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }
    }
}
