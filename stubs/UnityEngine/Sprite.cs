// Stand-in for UnityEngine.Sprite (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public bool packed => false;

        // The pivot is given in parts of the rect, as Unity takes it; the sprite keeps it in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null)
            {
                Debug.LogError("Sprite.Create: the texture is null.");
                return null;
            }
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                name = texture.name
            };
        }

        internal static Sprite Placeholder(string name)
        {
            Texture2D texture = new Texture2D(1, 1) { name = name };
            return new Sprite { texture = texture, rect = new Rect(0f, 0f, 1f, 1f), name = name };
        }
    }
}
