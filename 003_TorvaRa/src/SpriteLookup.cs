/*
 * Supplies sprites from two sources: a serialized array searched by name, and the Resources
 * folder. Loads from Resources are reference-counted for each texture. GetResourceSprite adds one
 * to the texture's count, and ReleaseResourceSprite subtracts one. The texture is unloaded only
 * when its count reaches zero, so every load should be paired with exactly one release.
 */
using TorvaRa;
using UnityEngine;
using System.Collections.Generic;

public class SpriteLookup : BetterSingleton<SpriteLookup>
{
    [SerializeField]
    private Sprite[] nonResourceSprites;

    [SerializeField]
    private Sprite transparentSprite;

    public Sprite TransparentSprite
    {
        get
        {
            return transparentSprite;
        }
    }

    private Dictionary<Texture, int> resourceSpriteTable;

    /// <summary>
    /// This is a linear search in which the first sprite with a matching name wins. It returns null
    /// when no sprite matches.
    /// </summary>
    public Sprite GetSprite(string name)
    {
        foreach (Sprite sprite in nonResourceSprites)
        {
            if (sprite.name == name)
            {
                return sprite;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null when no SpriteLookup instance exists, so nothing is loaded and nothing is
    /// counted.
    /// </summary>
    public static Sprite GetResourceSprite(string resource)
    {
        if (BetterSingleton<SpriteLookup>.Instance == null)
        {
            return null;
        }

        return BetterSingleton<SpriteLookup>.Instance.LoadResourceSprite(resource);
    }

    public static void ReleaseResourceSprite(Sprite sprite)
    {
        if (BetterSingleton<SpriteLookup>.Instance == null)
        {
            return;
        }

        // Packed sprites are skipped, so their textures are never counted down or unloaded here.
        if (sprite != null && !sprite.packed)
        {
            BetterSingleton<SpriteLookup>.Instance.UnloadResourceSprite(sprite);
        }
    }

    Sprite LoadResourceSprite(string resource)
    {
        if (string.IsNullOrEmpty(resource))
        {
            return null;
        }

        Sprite spr = Resources.Load<Sprite>(resource);
        if (spr != null)
        {
            IncreaseTextureCounter(spr.texture);
        }

        return spr;
    }

    void UnloadResourceSprite(Sprite sprite)
    {
        if (sprite == null || sprite.texture == null)
        {
            return;
        }

        // An untracked texture returns -1, which fails this check, so the texture is
        // left loaded.
        if (DecreaseTextureCounter(sprite.texture) == 0)
        {
            Resources.UnloadAsset(sprite.texture);
        }
    }

    /// <summary>
    /// The table is created lazily on the first load. For example, two sprites loaded from the same
    /// texture give that texture a count of 2.
    /// </summary>
    void IncreaseTextureCounter(Texture texture)
    {
        if (texture == null)
        {
            return;
        }

        if (resourceSpriteTable == null)
        {
            resourceSpriteTable = new Dictionary<Texture, int>();
        }

        if (!resourceSpriteTable.ContainsKey(texture))
        {
            resourceSpriteTable.Add(texture, 1);
        }
        else
        {
            resourceSpriteTable[texture]++;
        }
    }

    /// <summary>
    /// Continuing that example, the first release leaves a count of 1 and keeps the texture. The
    /// second release gives 0, removes the entry and lets UnloadResourceSprite unload the texture.
    /// </summary>
    int DecreaseTextureCounter(Texture texture)
    {
        if (resourceSpriteTable != null && resourceSpriteTable.ContainsKey(texture))
        {
            resourceSpriteTable[texture]--;

            int counter = resourceSpriteTable[texture];
            if (counter <= 0)
            {
                resourceSpriteTable.Remove(texture);
            }

            return counter;
        }

        return -1;
    }
}
