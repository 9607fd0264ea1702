/*
 * Turns a serialized list of per-level data into level lookups, XP requirements and bonus scaling.
 * Levels are 1-based: level n reads list entry n-1, and the list length is the maximum level. XP
 * per level follows a fixed formula, raised by half for the listed non-Common rarities. Cumulative
 * XP adds those amounts over the list entries up to the requested level.
 */
using System.Collections.Generic;
using UnityEngine;

public class CatLevelManager : Singleton<CatLevelManager>
{
    [Header("Cat levels (min = 1, max = 20)")]
    [SerializeField]
    private List<CatLevel> catLevels;

    public List<CatLevel> CatLevels
    {
        get { return catLevels; }
    }

    public int MaxLevel
    {
        get { return catLevels.Count; }
    }

    /// <summary>
    /// Accepts 1 through catLevels.Count; 0, negative values and anything past the list fail.
    /// </summary>
    private bool IsLevelValid(int level)
    {
        int index = level-1;
        return index >= 0 && index < MaxLevel;
    }

    public CatLevel? GetCatLevel(int level)
    {
        if (IsLevelValid(level) == false)
        {
            return null;
        }
        return catLevels[level - 1];
    }

    public bool HasReachedMaxLevel(int level)
    {
        // Any level at or beyond the list length counts as maxed, so out-of-range values also
        // return true.
        if (level >= MaxLevel)
            return true;
        else
            return false;
    }

    private int BaseXPLevel(int level)
    {
        // Level 1 needs 10, level 2 needs 25 and level 3 needs 40, so each level adds 15.
        return level * 10 + (level - 1) * 5;
    }

    public int CalculateXPRequiredForLevel(int level, KittyController.Rarity rarity)
    {
        if (IsLevelValid(level) == false)
        {
            return 0;
        }

        switch (rarity)
        {
            case KittyController.Rarity.Common:
                return BaseXPLevel(level);
            case KittyController.Rarity.Rare:
                // These rarities need 1.5 times the base, rounded up; level 2 gives 25 * 1.5 =
                // 37.5, which becomes 38.
                return Mathf.CeilToInt(BaseXPLevel(level) + BaseXPLevel(level) * 0.5f);
            case KittyController.Rarity.UltraRare:
                return Mathf.CeilToInt(BaseXPLevel(level) + BaseXPLevel(level) * 0.5f);
            case KittyController.Rarity.LimitedEdition:
                return Mathf.CeilToInt(BaseXPLevel(level) + BaseXPLevel(level) * 0.5f);
            case KittyController.Rarity.Special:
                return Mathf.CeilToInt(BaseXPLevel(level) + BaseXPLevel(level) * 0.5f);
            case KittyController.Rarity.Hero:
                // While the collection panel is in FtuMode, a Hero cat below level 2 needs only 3
                // XP.
                if (Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>().FtuMode && level < 2)
                    return 3;
                return Mathf.CeilToInt(BaseXPLevel(level) + BaseXPLevel(level) * 0.5f);
            case KittyController.Rarity.KittyAdventures:
                return Mathf.CeilToInt(BaseXPLevel(level) + BaseXPLevel(level) * 0.5f);
            default:
                // Rarities not listed get -1 rather than an amount.
                return -1;
        }
    }

    public int CalculateAccumulativeXPForLevel(int level, KittyController.Rarity rarity)
    {
        if (IsLevelValid(level) == false)
        {
            return 0;
        }

        int accumulativeXP = 0;
        // The loop stops at the first entry above the requested level, so the list must be in
        // ascending level order. For Common at level 3 the sum is 10 + 25 + 40 = 75.
        foreach (var catLevel in catLevels)
        {
            if (catLevel.level > level)
                break;
            accumulativeXP += CalculateXPRequiredForLevel(catLevel.level, rarity);
        }
        return accumulativeXP;
    }

    public int GetAdjustedBonus(int level, int amount)
    {
        if (IsLevelValid(level) == false)
        {
            return amount;
        }

        // xpAndCoinBonus is a fraction: 100 with a bonus of 0.2 becomes 120, rounded to the
        // nearest integer. An invalid level returns the amount unchanged.
        return Mathf.RoundToInt(amount + amount * catLevels[level-1].xpAndCoinBonus);
    }

    public List<CustomKittyAttributes> CatsAtOrAboveLevel(int level)
    {
        List<CustomKittyAttributes> catsAboveLevel = new List<CustomKittyAttributes>();

        foreach (var kitty in BetterSingleton<PlayerKitties>.Instance.CatCollection)
        {
            // Cats exactly at the level are included as well as those above it.
            if (kitty.level >= level)
                catsAboveLevel.Add(kitty);
        }

        return catsAboveLevel;
    }

    public UnlockLevel GetUnlocksForLevel(int level)
    {
        var catLevel = GetCatLevel(level);
        if (catLevel.HasValue)
            return catLevel.Value.unlockLevels;
        return null;
    }

    public List<ShopItem> GetAllUnlockableShopItems()
    {
        int i = 1;
        UnlockLevel us;
        List<ShopItem> ret = new List<ShopItem>();
        // Walks the fixed range of levels 1 to 20 and keeps only unlock items that are furniture.
        do
        {
            us = GetUnlocksForLevel(i);
            foreach (UnlockTier ut in us.unlockTiers)
            {
                if(ut.unlockItem is ShopFurnitureItem)
                {
                    ret.Add(ut.unlockItem as ShopFurnitureItem);
                }
            }
            i++;
        }
        while (i <= 20);

        return ret;
    }
}
