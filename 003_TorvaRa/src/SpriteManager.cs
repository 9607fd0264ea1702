using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// This script handles managing sprite resources
/// </summary>
public class SpriteManager : PersistentSingleton<SpriteManager> {
    #region Public delegates
    public delegate void OnSpriteCreate();
    public delegate void OnSpriteCreateFailed();
    #endregion

    [Header("Default Sprites")]
    [SerializeField]
    private Sprite transparentSprite;

    [Header("Preloaded Sprites")]
    [SerializeField]
    private List<Sprite> commonSprites;

    #region Private variables
    /// <summary>
    /// Counts resource sprite loads per texture so a texture is unloaded only when its last loaded
    /// sprite is released.
    /// </summary>
    private TextureCounter resourceTextureCounter;
    #endregion

    #region Public properties

    /// <summary>
    /// Gets the transparent sprite.
    /// Returns null if the SpriteManager has not been initialized
    /// </summary>
    /// <value>The transparent sprite.</value>
    public static Sprite TransparentSprite {
        get {
            return (Instance != null) ? Instance.transparentSprite : null;
        }
    }
    #endregion

    #region Private properties
    /// <summary>
    /// Gets the list of preloaded sprites.
    /// </summary>
    /// <value>The preloaded sprites.</value>
    List<Sprite> CommonSprites {
        get {
            // A serialized list left unassigned becomes an empty list, so lookups find nothing
            // instead of throwing.
            if (commonSprites == null) {
                commonSprites = new List<Sprite>();
            }
            return commonSprites;
        }
    }

    /// <summary>
    /// Gets the resource texture counter.
    /// </summary>
    /// <value>The resource texture counter.</value>
    TextureCounter ResourceTextureCounter {
        get {
            if (resourceTextureCounter == null) {
                resourceTextureCounter = new TextureCounter();
            }
            return resourceTextureCounter;
        }
    }
    #endregion

    #region Class implementations
    /// <summary>
    /// Class for keeping track of textures that reference counts
    /// </summary>
    public class TextureCounter {
        #region Public delegates
        public delegate void NameAndCountDelegate(string name, int count);
        #endregion


        #region Private Variables
        /// <summary>
        /// Keyed by texture, not by sprite, so several sprites sharing one texture share a single
        /// count.
        /// </summary>
        Dictionary<Texture, int> textureCounts;
        #endregion

        #region Private Propeties
        Dictionary<Texture, int> TextureCounts {
            get {
                if (textureCounts == null) {
                    textureCounts = new Dictionary<Texture, int>();
                }
                return textureCounts;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Increases a texture's count.  If the texture wasn't already counted, it gets added
        /// </summary>
        /// <param name="texture">The Texutre2D.</param>
        public void IncreaseTextureCount(Texture texture) {
            // Null textures are ignored and never enter the dictionary.
            if (texture == null) {
                return;
            }
            if (TextureCounts.ContainsKey(texture)) {
                TextureCounts [texture]++;
            } else {
                TextureCounts.Add(texture, 1);
            }
        }

        /// <summary>
        /// Decreases a count for a texture.  If the counter reaches zero, it is removed from the dictionary
        /// If the texture is not found, it returns -1
        /// </summary>
        /// <returns>The texture count.</returns>
        /// <param name="texture">The Texture2D.</param>
        public int DecreaseTextureCount(Texture texture) {
            // A texture that was never counted, or was already removed, leaves the dictionary
            // unchanged and returns -1.
            if (TextureCounts.ContainsKey(texture)) {
                TextureCounts [texture]--;
                
                int count = TextureCounts [texture];

                //Remove the item when nothing references it
                if (count <= 0) {
                    // Removing the entry at zero means a later load of the same texture starts
                    // again at 1.
                    TextureCounts.Remove(texture);
                }
                return count;
            }
            return -1;
        }


        /// <summary>
        /// Iterates the count dictionary and provides the name and count for each item.
        /// </summary>
        /// <param name="nameAndCountDelegate">Name and count delegate.</param>
        public void ForEachItem(NameAndCountDelegate nameAndCountDelegate = null) {
            if (nameAndCountDelegate != null) {
                foreach (KeyValuePair<Texture, int> item in TextureCounts) {
                    // Entries whose texture has been destroyed compare equal to null in Unity and
                    // are skipped.
                    if (item.Key != null) {
                        nameAndCountDelegate.Invoke(item.Key.name, item.Value);
                    }
                }
            }
        }
        #endregion

    }
    #endregion

    #region Public methods
    /// <summary>
    /// Invokes a delegate for each texture count item
    /// </summary>
    /// <param name="nameAndCountDelegate">Name and count delegate.</param>
    public void ForEachResourceTexture(TextureCounter.NameAndCountDelegate nameAndCountDelegate = null) {
        // With no delegate the call does nothing.
        if (nameAndCountDelegate != null) {
            ResourceTextureCounter.ForEachItem(nameAndCountDelegate);
        }
    }

    /// <summary>
    /// Gets a preloaded sprite.
    /// Returns the fallbackSprite if not found
    /// </summary>
    /// <returns>The preloaded sprite.</returns>
    /// <param name="spriteName">Sprite name.</param>
    /// <param name="fallbackSprite">Fallback sprite.</param>
    public static Sprite GetPreloadedSprite(string spriteName, Sprite fallbackSprite = null) {
        if (Instance == null) {
            return fallbackSprite;
        }

        // Linear search by name; the first match wins when two sprites share a name. A null entry
        // in the list would throw here.
        foreach (Sprite sprite in Instance.CommonSprites) {
            if (sprite.name == spriteName) {
                return sprite;
            }
        }
        return fallbackSprite;
    }

    /// <summary>
    /// Returns true if the given sprite is transparent
    /// </summary>
    /// <returns><c>true</c>, if transparent was ised, <c>false</c> otherwise.</returns>
    /// <param name="sprite">Sprite.</param>
    public static bool IsTransparent(Sprite sprite) {
        // A null sprite is never treated as transparent, even when TransparentSprite itself is
        // null.
        return (sprite != null && sprite == TransparentSprite);
    }

    #endregion

    #region Private methods
    protected override void Initialize() {
        base.Initialize();
    }

    void CreateDebugTools() {
        DebugMenu.Instance.SetFunction("SpriteManager_ShowTestPanel", "Display SpriteManagerPanel", delegate()
        {
            SpriteManager.Instance.ShowTestPanel();
            DebugMenu.Instance.Close();
        });
    }

    public void ShowTestPanel() {
    }

    /// <summary>
    /// Called to create a sprite sprite from a texture loaded from disc.
    /// Deleting the texture is left up to the caller.  Pass only .png file paths
    /// </summary>
    /// <returns>The sprite.</returns>
    /// <param name="path">Path.</param>
    /// <param name="size">Size.</param>
    /// <param name="onSpriteCreate">On sprite create.</param>
    public static Sprite CreateSprite(string path, int size, OnSpriteCreate onSpriteCreate = null) {
        // A missing file returns null without invoking either callback.
        if (File.Exists(path)) {
            if (onSpriteCreate != null) {
                // The callback runs before the texture is decoded, so it cannot tell whether
                // loading succeeded.
                onSpriteCreate();
            }
            // The size is only the starting allocation; LoadImage resizes the texture to the
            // image's real dimensions.
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.LoadImage(File.ReadAllBytes(path));

            // The rect uses the texture's size after loading, with the pivot centred at (0.5,
            // 0.5).
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)); 
            return sprite;
        }
        return null;
    }

   
    /// <summary>
    /// Called to create a sprite sprite from a texture loaded from disc.
    /// Deleting the texture is left up to the caller.  Pass only .png file paths
    /// </summary>
    /// <returns>The sprite.</returns>
    /// <param name="path">Path.</param>
    /// <param name="size">Size.</param>
    /// <param name="onSpriteCreate">On sprite create.</param>
    /// <param name="onSpriteCreateFailed">On sprite create failed.</param>
    /// <param name="fallbackSprite">Fallback sprite.</param>
    public static Sprite CreateSprite(string path, int size, OnSpriteCreate onSpriteCreate = null, OnSpriteCreateFailed onSpriteCreateFailed = null, Sprite fallbackSprite = null) {
        // Only a missing file counts as failure; a file that fails to decode still yields a
        // sprite.
        Sprite newSprite = CreateSprite(path, size, onSpriteCreate);
        if (newSprite == null) {
            if (onSpriteCreateFailed != null) {
                onSpriteCreateFailed();
            }
            return fallbackSprite;
        } else {
            return newSprite;
        }
    }

    /// <summary>
    /// Loads a sprite from a resource path.
    /// This sprite must be released using SpriteManager.ReleaseSprite
    /// </summary>
    /// <returns>The sprite sprite.</returns>
    /// <param name="spriteResourcePath">Sprite resource path.</param>
    public static Sprite GetResourceSprite(string spriteResourcePath) {
        if (Instance == null) {
            return null;
        }
        // Returns null when no SpriteManager exists, and nothing is counted in that case.
        return Instance.LoadResourceSprite(spriteResourcePath);
    }

    Sprite LoadResourceSprite(string spriteResourcePath) {
        if (string.IsNullOrEmpty(spriteResourcePath)) {
            return null;
        }

        // Only sprites that loaded are counted, so a null result needs no release.
        Sprite resourceSprite = Resources.Load<Sprite>(spriteResourcePath);

        if (resourceSprite != null) {
            ResourceTextureCounter.IncreaseTextureCount(resourceSprite.texture);
        }

        return resourceSprite;
    }

    /// <summary>
    /// Unloads a resource sprite so the underlying texture can be unloaded.
    /// </summary>
    /// <returns><c>true</c>, if resource sprite was released, <c>false</c> otherwise.</returns>
    public static bool ReleaseResourceSprite(Sprite sprite) {
        //Don't release packed sprites
        if (Instance == null || sprite == null || sprite.packed) {
            // Packed sprites are never counted or unloaded here.
            return false;
        }

        return Instance.UnloadResourceSprite(sprite);
    }

    /// <summary>
    /// Unloads a resource sprite so the underlying texture can be unloaded.
    /// Sprites created from packed textures must set packed = true
    /// </summary>
    /// <returns><c>true</c>, if resource sprite was released, <c>false</c> otherwise.</returns>
    /// <param name="sprite">Sprite to release</param>
    /// <param name="packed">If set to <c>true</c> it is a packed sprite.</param>
    public static bool ReleaseResourceSprite(Sprite sprite, bool packed) {
        //Don't release packed sprites
        if (Instance == null || packed) {
            // This overload trusts the caller's packed flag instead of sprite.packed.
            return false;
        }
        return Instance.UnloadResourceSprite(sprite);
    }

    bool UnloadResourceSprite(Sprite sprite) {
        if (sprite == null || sprite.texture == null) {
            return false;
        }

        // A return of -1 from a never-counted texture leaves that texture loaded; only the release
        // of the last counted load unloads it.
        int count = ResourceTextureCounter.DecreaseTextureCount(sprite.texture);
        if (count == 0) {
            // Every sprite still using this texture loses its image once it is unloaded.
            Resources.UnloadAsset(sprite.texture);
        }
        // Returns true whenever the sprite has a texture, whether or not it was counted.
        return true;
    }
    #endregion
}
