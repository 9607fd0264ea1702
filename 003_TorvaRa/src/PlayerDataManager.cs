/*
 * Holds the game's tuning values as serializable structs filled in through the inspector. These
 * are gathered as public fields on one PlayerDataManager component, which other code reaches
 * through a static Instance. Several structs map a player level to a value through fixed level
 * bands, checked from the top band down. PlayerDataTreats maps a pack size to a price through
 * parallel arrays. The exploration coin range reads the current level from PlayerLevel, and
 * Instance is set only by the first PlayerDataManager to wake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cost of adding cats is stored per level band, each field's name giving its range, and
/// GetCostOfAddingCatsForLevel picks among them.
/// </summary>
[Serializable]
public struct PlayerDataHouse
{
    [Header("Adding cats")]
    public int CostOfAddingCatsLevels1To11;

    public int CostOfAddingCatsLevels12To21;

    public int CostOfAddingCatsLevels22To31;

    public int CostOfAddingCatsLevels32To41;

    public int CostOfAddingCatsLevels42To51;

    public int CostOfAddingCatsLevels52To61;

    public int CostOfAddingCatsLevels62To71;

    public int CostOfAddingCatsLevels72To80;

    [Header("Increase total cats per room")]
    public int AdditionalCatsAllowedPerRoom;

    [Header("Visiting cats")]
    [Tooltip("Visiting cat duration in minutes")]
    public int VisitingCatDuration;

    /// <summary>
    /// Thresholds are tested from the highest band down, so a level lands in the first band it
    /// exceeds. Level 12 passes the &gt; 11 test and gets the 12 to 21 cost. Level 11 falls through
    /// to the 1 to 11 cost, and level 72 gets the 72 to 80 cost. Nothing caps either end, so levels
    /// above 80 use the last band and zero or negative levels use the first.
    /// </summary>
    public int GetCostOfAddingCatsForLevel(int level)
    {
        // Check for highest level to lowest level
        if (level > 71)
        {
            return CostOfAddingCatsLevels72To80;
        }
        else if (level > 61)
        {
            return CostOfAddingCatsLevels62To71;
        }
        else if (level > 51)
        {
            return CostOfAddingCatsLevels52To61;
        }
        else if (level > 41)
        {
            return CostOfAddingCatsLevels42To51;
        }
        else if (level > 31)
        {
            return CostOfAddingCatsLevels32To41;
        }
        else if (level > 21)
        {
            return CostOfAddingCatsLevels22To31;
        }
        else if (level > 11)
        {
            return CostOfAddingCatsLevels12To21;
        }

        return CostOfAddingCatsLevels1To11;
    }
}

/// <summary>
/// Exploration tuning: limits, find chances and counts, and per-band minimum and maximum coin and
/// XP rewards, looked up the same way as the house cost.
/// </summary>
[Serializable]
public struct PlayerDataExploration
{        
    public int MaxLimitOfCatsPerLocation;

    [Header("Notifications")]
    [Tooltip("Duration in hours")]
    public int NoCatsInNeighbourhoodDuration;

    [Header("Common cat chances")]
    public int ChanceBeforeLevel9;

    public int ChanceFromLevel9Onwards;

    [Header("Furniture find chances")]
    public float FurnitureRewardChance;
    public float FurnitureLowFindChance;
    public float FurnitureMediumFindChance;
    public float FurnitureHighFindChance;
    
    [Header("Rare cats")]
    public int RareCatFindTotal;

    public int RareCatFindDuration;

    public int RareCatFindCount;

    [Header("Common cats")]
    public int CommonCatFindTotal;

    public int CommonCatFindDuration;

    public int CommonCatFindCount;

    [Header("Furniture items")]
    public int FurnitureFindTotal;

    public int FurnitureFindDuration;

    public int FurnitureFindCount;

    [Header("Min coin returns")]
    public int MinCoinsLevels1To11;

    public int MinCoinsLevels12To21;

    public int MinCoinsLevels22To31;

    public int MinCoinsLevels32To41;

    public int MinCoinsLevels42To51;

    public int MinCoinsLevels52To61;

    public int MinCoinsLevels62To71;

    public int MinCoinsLevels72To80;

    [Header("Max coin returns")]
    public int MaxCoinsLevels1To11;

    public int MaxCoinsLevels12To21;

    public int MaxCoinsLevels22To31;

    public int MaxCoinsLevels32To41;

    public int MaxCoinsLevels42To51;

    public int MaxCoinsLevels52To61;

    public int MaxCoinsLevels62To71;

    public int MaxCoinsLevels72To80;

    /// <summary>
    /// Range only limits the inspector slider to 0 to 100. It does not stop a value outside that
    /// range being set from code.
    /// </summary>
    [Range(0, 100)][SerializeField]
    public int CoinRewardChance;

    [SerializeField]
    public List<ExplorationManager.RepeatExplorationCoinBonus> RandomExplorationCoinBonuses;

    [SerializeField]
    public int RandomExplorationCoinBonusMinimumWait;

    [Header("Min XP returns")]
    public int MinXPLevels1To11;

    public int MinXPLevels12To21;

    public int MinXPLevels22To31;

    public int MinXPLevels32To41;

    public int MinXPLevels42To51;

    public int MinXPLevels52To61;

    public int MinXPLevels62To71;

    public int MinXPLevels72To80;

    [Header("Max XP returns")]
    public int MaxXPLevels1To11;

    public int MaxXPLevels12To21;

    public int MaxXPLevels22To31;

    public int MaxXPLevels32To41;

    public int MaxXPLevels42To51;

    public int MaxXPLevels52To61;

    public int MaxXPLevels62To71;

    public int MaxXPLevels72To80;
    
    [Header("Candy drop rates")]
    public int MinSmallCandyDropRate;

    public int MaxSmallCandyDropRate;

    public int MinMediumCandyDropRate;

    public int MaxMediumCandyDropRate;

    public int MinLargeCandyDropRate;

    public int MaxLargeCandyDropRate;

    [Header("Number of cats sent exploring to start finding St. Catrick")]
    public int NumberOfCatsSentExploring;

    /// <summary>
    /// Uses the same descending test: level 40 fails &gt; 41 but passes &gt; 31, so it returns
    /// MinCoinsLevels32To41.
    /// </summary>
    public int GetMinCoinsForLevel(int level)
    {
        // Check for highest level to lowest level
        if (level > 71)
        {
            return MinCoinsLevels72To80;
        }
        else if (level > 61)
        {
            return MinCoinsLevels62To71;
        }
        else if (level > 51)
        {
            return MinCoinsLevels52To61;
        }
        else if (level > 41)
        {
            return MinCoinsLevels42To51;
        }
        else if (level > 31)
        {
            return MinCoinsLevels32To41;
        }
        else if (level > 21)
        {
            return MinCoinsLevels22To31;
        }
        else if (level > 11)
        {
            return MinCoinsLevels12To21;
        }

        return MinCoinsLevels1To11;
    }

    /// <summary>
    /// Upper end of the coin band, paired with GetMinCoinsForLevel by BaseCoinRange.
    /// </summary>
    public int GetMaxCoinsForLevel(int level)
    {
        // Check for highest level to lowest level
        if (level > 71)
        {
            return MaxCoinsLevels72To80;
        }
        else if (level > 61)
        {
            return MaxCoinsLevels62To71;
        }
        else if (level > 51)
        {
            return MaxCoinsLevels52To61;
        }
        else if (level > 41)
        {
            return MaxCoinsLevels42To51;
        }
        else if (level > 31)
        {
            return MaxCoinsLevels32To41;
        }
        else if (level > 21)
        {
            return MaxCoinsLevels22To31;
        }
        else if (level > 11)
        {
            return MaxCoinsLevels12To21;
        }

        return MaxCoinsLevels1To11;
    }

    /// <summary>
    /// XP lower bound per band, using the same thresholds, so a level on a band edge such as 21
    /// still counts in the 12 to 21 band.
    /// </summary>
    public int GetMinXPForLevel(int level)
    {
        // Check for highest level to lowest level
        if (level > 71)
        {
            return MinXPLevels72To80;
        }
        else if (level > 61)
        {
            return MinXPLevels62To71;
        }
        else if (level > 51)
        {
            return MinXPLevels52To61;
        }
        else if (level > 41)
        {
            return MinXPLevels42To51;
        }
        else if (level > 31)
        {
            return MinXPLevels32To41;
        }
        else if (level > 21)
        {
            return MinXPLevels22To31;
        }
        else if (level > 11)
        {
            return MinXPLevels12To21;
        }

        return MinXPLevels1To11;
    }

    /// <summary>
    /// XP upper bound per band. Its bands match the minimum lookup, so both values for one level
    /// come from the same band.
    /// </summary>
    public int GetMaxXPForLevel(int level)
    {
        // Check for highest level to lowest level
        if (level > 71)
        {
            return MaxXPLevels72To80;
        }
        else if (level > 61)
        {
            return MaxXPLevels62To71;
        }
        else if (level > 51)
        {
            return MaxXPLevels52To61;
        }
        else if (level > 41)
        {
            return MaxXPLevels42To51;
        }
        else if (level > 31)
        {
            return MaxXPLevels32To41;
        }
        else if (level > 21)
        {
            return MaxXPLevels22To31;
        }
        else if (level > 11)
        {
            return MaxXPLevels12To21;
        }

        return MaxXPLevels1To11;
    }        

    /// <summary>
    /// Reads the player's current level at call time and pairs the minimum and maximum coins of its
    /// band. At level 30, for example, both values come from the 22 to 31 fields.
    /// </summary>
    public MinMaxPair<int> BaseCoinRange()
    {
        int currentLevel = PlayerLevel.Instance.Level.Value;
        return new MinMaxPair<int>(GetMinCoinsForLevel(currentLevel), GetMaxCoinsForLevel(currentLevel));
    }
}

/// <summary>
/// Lure tuning. The base coin cost follows the same level bands as the house and exploration
/// values.
/// </summary>
[Serializable]
public struct PlayerDataLures
{
    public int BaseCost;

    public int MaxLimit;

    [Header("Base coin costs")]
    public int BaseCoinsLevels1To11;

    public int BaseCoinsLevels12To21;

    public int BaseCoinsLevels22To31;

    public int BaseCoinsLevels32To41;

    public int BaseCoinsLevels42To51;

    public int BaseCoinsLevels52To61;

    public int BaseCoinsLevels62To71;

    public int BaseCoinsLevels72To80;

    [Header("Minimum Lures For Special Reward")]
    public int MinimumLureCountForSpecialReward;

    public int MinimumLureCountForCandyReward;

    [Header("Base exploration cost")]
    public bool EnableBaseExplorationCost;

    /// <summary>
    /// Same descending test: level 62 returns BaseCoinsLevels62To71, and level 61 returns
    /// BaseCoinsLevels52To61.
    /// </summary>
    public int GetBaseCoinCostForLevel(int level)
    {
        // Check for highest level to lowest level
        if (level > 71)
        {
            return BaseCoinsLevels72To80;
        }
        else if (level > 61)
        {
            return BaseCoinsLevels62To71;
        }
        else if (level > 51)
        {
            return BaseCoinsLevels52To61;
        }
        else if (level > 41)
        {
            return BaseCoinsLevels42To51;
        }
        else if (level > 31)
        {
            return BaseCoinsLevels32To41;
        }
        else if (level > 21)
        {
            return BaseCoinsLevels22To31;
        }
        else if (level > 11)
        {
            return BaseCoinsLevels12To21;
        }

        return BaseCoinsLevels1To11;
    }
}

/// <summary>
/// Treat prices are kept in parallel arrays: entry i of each price array is the price of the pack
/// size at entry i of PackAmounts. Every price array therefore needs at least as many entries as
/// PackAmounts.
/// </summary>
[Serializable]
public struct PlayerDataTreats
{
    public int[] PackAmounts;

    public int[] CatnipPrices;

    public int[] CookiePrices;

    public int[] CupcakePrices;

    public int[] JellyMicePrices;

    /// <summary>
    /// Linear search for a pack size. With repeated sizes the first position wins, and an unlisted
    /// size gives -1.
    /// </summary>
    private int GetPackIndex(int pack)
    {
        int index = 0;
        foreach (int packAmount in PackAmounts)
        {
            if (pack == packAmount)
            {
                return index;
            }
            
            index += 1;
        }

        return -1;
    }

    /// <summary>
    /// Returns 0 both for an unlisted pack size and for a treat id that matches no case, so 0
    /// cannot be told apart from a free pack. With PackAmounts 5, 10, 20, for example, a request
    /// for a pack of 10 cookies reads CookiePrices[1].
    /// </summary>
    public int GetTreatCostWithPack(TreatItem treat, int pack)
    {
        int packIndex = GetPackIndex(pack);
        if (packIndex < 0)
        {
            return 0;
        }

        // Ids are matched exactly and case-sensitively, including the space in Jelly Mice.
        switch (treat.TreatId)
        {
            case "Catnip":
                return CatnipPrices[packIndex];
            case "Cookie":
                return CookiePrices[packIndex];
            case "Cupcake":
                return CupcakePrices[packIndex];
            case "Jelly Mice":
                return JellyMicePrices[packIndex];
        }

        return 0;
    }
}

/// <summary>
/// Scene component that owns one copy of each tuning struct. Other code reads it through Instance,
/// as NamesManager does for the name settings.
/// </summary>
[RequireComponent(typeof(PlayerDataTreats))]
[RequireComponent(typeof(PlayerDataNameManager))]
[RequireComponent(typeof(PlayerDataQuests))]
[RequireComponent(typeof(PlayerDataLuckySpin))]
[RequireComponent(typeof(PlayerDataIAP))]
[RequireComponent(typeof(PlayerDataChooseCats))]
[RequireComponent(typeof(PlayerDataDailyRewards))]
[RequireComponent(typeof(PlayerDataHardware))]
[RequireComponent(typeof(PlayerDataCurrency))]
[RequireComponent(typeof(PlayerDataHouse))]
[RequireComponent(typeof(PlayerDataKittySpawner))]
[RequireComponent(typeof(PlayerDataPassiveRewards))]
[RequireComponent(typeof(PlayerDataYardRewards))]
[RequireComponent(typeof(PlayerDataShop))]
[RequireComponent(typeof(PlayerDataKitties))]
[RequireComponent(typeof(PlayerDataExploration))]
[RequireComponent(typeof(PlayerDataKittyAdventures))]
[RequireComponent(typeof(PlayerDataRibbon))]
[RequireComponent(typeof(PlayerDataCandy))]
[RequireComponent(typeof(PlayerDataLeaderboardRanges))]
[RequireComponent(typeof(MkServerDetails))]
[RequireComponent(typeof(KittyAdventuresRewardRateMinMax))]
[RequireComponent(typeof(PlayerDataFacebook))]
[RequireComponent(typeof(PlayerKittyChests))]
[RequireComponent(typeof(PlayerDataAds))]
[RequireComponent(typeof(PlayerDataAdditionalCats))]
[RequireComponent(typeof(PlayerDataMysteryIsland))]
[RequireComponent(typeof(PlayerDataInventory))]
[RequireComponent(typeof(PlayerDataFurniture))]
[RequireComponent(typeof(PlayerDataFTU))]
public class PlayerDataManager : MonoBehaviour
{
    /// <summary>
    /// Assigned only in Awake. The private setter stops other classes from replacing it.
    /// </summary>
    public static PlayerDataManager Instance 
    { 
        get; 
        private set; 
    }

    [Header("Currency (coins and gems)")]
    public PlayerDataCurrency Currency;

    [Header("Kitty spawner (timers)")]
    public PlayerDataKittySpawner KittySpawner;

    [Header("Passive rewards (min and max)")]
    public PlayerDataPassiveRewards PassiveRewards;

    [Header("Furniture items (interactions)")]
    public PlayerDataFurniture Furniture;

    /// <summary>
    /// PlayerDataHouse is a struct, so copying it into a local variable gives a separate copy. Only
    /// changes made through this field reach the component.
    /// </summary>
    [Header("House (costs)")]
    public PlayerDataHouse House;

    [Header("Kitty details")]
    public PlayerDataKitties Kitties;

    [Header("Exploration (amounts and costs)")]
    public PlayerDataExploration Exploration;

    [Header("Lures (cost and limits)")]
    public PlayerDataLures Lures;

    [Header("Map (zoom scale)")]
    public PlayerDataMap Map;

    [Header("Yard rewards")]
    public PlayerDataYardRewards YardRewards;

    [Header("Shop (timers)")]           
    public PlayerDataShop Shop;

    [Header("Hardware (costs)")]
    public PlayerDataHardware Hardware;

    [Header("Quests (timers)")]           
    public PlayerDataQuests Quests;

    [Header("Treats (costs and amounts)")]
    public PlayerDataTreats Treats;

    [Header("Lucky spin (costs)")]
    public PlayerDataLuckySpin LuckySpin;

    [Header("Daily rewards (types and amounts)")]
    public PlayerDataDailyRewards DailyRewards;

    [Header("Choose cats")]
    public PlayerDataChooseCats ChooseCats;

    [Header("Story Stuff")]
    public PlayerDatStories StoryData;

    [Header("IAP")]    
    public PlayerDataIAP IAP;

    [Header("Name manager")]
    public PlayerDataNameManager NameManager;

    [Header("Additional cats for rooms")]
    public PlayerDataAdditionalCats AdditionalCats;

    [Header("Ads")]
    public PlayerDataAds Ads;

    [Header("Kitty chests")]
    public PlayerKittyChests KittyChests;

    [Header("Mystery island")]
    public PlayerDataMysteryIsland MysteryIsland;

    [Header("FTU story moments")]
    public PlayerDataFTU FTU;

    [Header("Inventory")]
    public PlayerDataInventory Inventory;

    [Header("Candy details")]
    public PlayerDataCandy Candy;

    [Header("Ribbon details")]
    public PlayerDataRibbon Ribbon;

    [Header("KittyAdventures")]
    public PlayerDataKittyAdventures kittyAdventures;

    /// <summary>
    /// Neither field has a Header of its own, so both appear in the inspector under the
    /// KittyAdventures heading.
    /// </summary>
    public PlayerDataLeaderboardRanges LeaderboardRanges;

    public KittyAdventuresRewardRateMinMax RewardRateMinMax;

    [Header("Facebook")]
    public PlayerDataFacebook Facebook;

    [Header("Server Details")]
    public MkServerDetails ServerDetails;

    /// <summary>
    /// The first PlayerDataManager to wake becomes Instance. Any later one returns early, is not
    /// destroyed and can never be reached through Instance. Code that reads Instance before this
    /// Awake runs gets null.
    /// </summary>
    private void Awake()
    {
        if(Instance != null)
        {
            return;
        }

        Instance = this;
    }
}
