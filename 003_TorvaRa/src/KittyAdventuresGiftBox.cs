/*
 * Holds a gift box's contents, set in the inspector or by the constructor, and exposes them
 * read-only. The chest is stored as a flag plus a type, and GetChestType folds the two into one
 * nullable value.
 */
using System;
using UnityEngine;

/// <summary>
/// The contents of a gift box given for a leaderboard rank (or as a one-off gift).
/// </summary>
[Serializable]
public class KittyAdventuresGiftBox
{
    [SerializeField]
    private int ribbons;

    [SerializeField]
    private int coins;

    [SerializeField]
    private int gems;

    [SerializeField]
    private int treats;

    [SerializeField]
    private bool hats;

    [SerializeField]
    private bool hasChest;

    [SerializeField]
    private KittyChestsManager.KittyChestType chestType;

    [SerializeField]
    private string spriteResourcePath;

    /// <summary>
    /// Sets only ribbons, coins and gems. Treats stay 0, hats and hasChest stay false and the
    /// sprite path stays null, so a box built here has no treats, hats or chest.
    /// </summary>
    public KittyAdventuresGiftBox(int ribbons, int coins, int gems)
    {
        this.ribbons = ribbons;
        this.coins = coins;
        this.gems = gems;
    }

    public int Ribbons
    {
        get
        {
            return ribbons;
        }
    }

    public int Coins
    {
        get
        {
            return coins;
        }
    }

    public int Gems
    {
        get
        {
            return gems;
        }
    }

    public int Treats
    {
        get
        {
            return treats;
        }
    }

    public bool HasTreats
    {
        get
        {
            // A zero or negative count both read as no treats.
            return treats > 0;
        }
    }

    public bool HasHats
    {
        get
        {
            return hats;
        }
    }

    public string SpriteResourcePath
    {
        get
        {
            return spriteResourcePath;
        }
    }

    /// <summary>
    /// Null when the box holds no chest.
    /// </summary>
    public KittyChestsManager.KittyChestType? GetChestType()
    {
        // chestType always holds some value, the enum's default at worst, so this flag alone
        // decides whether the box has a chest.
        if (!hasChest)
        {
            return null;
        }

        return chestType;
    }
}
