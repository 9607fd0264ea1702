/*
 * Lets callers write item.GetParameterWrapper(...) instead of
 * ManagedSprite.GetParameterWrapper(item, ...); each overload passes its arguments straight to the
 * ManagedSprite overload for the same type and returns its result.
 */
using UnityEngine;

/// <summary>
/// ManagedSprite.GetParameterWrapper called on the item itself.
/// </summary>
public static class ManagedSpriteExtensions
{
    /// <summary>
    /// Shop items, hats, kitty items and custom cats take a thumbnail flag, which defaults to the
    /// full-size sprite; all defaults leave fallbackSprite null.
    /// </summary>
    public static ManagedSprite.ParameterWrapper GetParameterWrapper(this ShopItem shopItem, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        return ManagedSprite.GetParameterWrapper(shopItem, thumbnail, fallbackSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(this ShopHatItem shopHatItem, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        return ManagedSprite.GetParameterWrapper(shopHatItem, thumbnail, fallbackSprite);
    }

    /// <summary>
    /// Treats, hardware and rarities have no thumbnail flag; only the fallback sprite can be given.
    /// </summary>
    public static ManagedSprite.ParameterWrapper GetParameterWrapper(this TreatItem treatItem, Sprite fallbackSprite = null)
    {
        return ManagedSprite.GetParameterWrapper(treatItem, fallbackSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(this MaterialItem hardwareItem, Sprite fallbackSprite = null)
    {
        return ManagedSprite.GetParameterWrapper(hardwareItem, fallbackSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(this KittyItem kittyItem, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        return ManagedSprite.GetParameterWrapper(kittyItem, thumbnail, fallbackSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(this CustomKittyAttributes customKittyAttributes, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        return ManagedSprite.GetParameterWrapper(customKittyAttributes, thumbnail, fallbackSprite);
    }

    /// <summary>
    /// For locations the second flag is zoomed, not thumbnail, and it is passed in the same
    /// argument position.
    /// </summary>
    public static ManagedSprite.ParameterWrapper GetParameterWrapper(this LocationItem locationItem, bool zoomed = false, Sprite fallbackSprite = null)
    {
        return ManagedSprite.GetParameterWrapper(locationItem, zoomed, fallbackSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(this KittyController.Rarity rarity, Sprite fallbackSprite = null)
    {
        return ManagedSprite.GetParameterWrapper(rarity, fallbackSprite);
    }
}
