/*
 * Keeps a saved list of pending reward entries and turns each entry back into a reward object.
 * PendingManager loads the whole list from MKPlayerPrefs as a JSON array when it wakes, and it
 * writes the whole list back after each add or removal. PendingItem records the source, reward
 * kind, item identifier, amount and creation time. Each of its Get...Reward methods builds one
 * reward type and returns null when the entry is of another kind or its item cannot be found.
 * PendingItemComparer compares entries by item identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TorvaRa;

public class PendingManager : Singleton<PendingManager>
{
    [Serializable]
    public enum PendingType
    {
        Exploration,
        LuckySpin,
        DailyReward,
        PassiveReward
    }

    [SerializeField]
    private List<PendingItem> pendingItems;
    
    /// <summary>
    /// This one key holds the entire list. If it changed, entries saved earlier could no longer be
    /// loaded.
    /// </summary>
    private const string PREFS_KEY = "PendingManager_PendingItems";
    
    public List<PendingItem> PendingItems 
    {
        get 
        {
            return pendingItems;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        LoadPendingItems();
    }
    
    /// <summary>
    /// If nothing is saved, the list starts empty and false is returned. Otherwise the stored JSON
    /// replaces whatever list was there, including one set in the inspector.
    /// </summary>
    public bool LoadPendingItems()
    {
        if (!MKPlayerPrefs.HasKey(PREFS_KEY))
        {
            pendingItems = new List<PendingItem>();
            return false;
        }

        string json = MKPlayerPrefs.GetString(PREFS_KEY, string.Empty);
        pendingItems = JsonHelper.FromJson<PendingItem>(json).ToList();
        return true;
    }

    /// <summary>
    /// Rewrites the whole stored string on every call.
    /// </summary>
    public void SavePendingItems()
    {
        string json = JsonHelper.ToJson<PendingItem>(pendingItems.ToArray());
        MKPlayerPrefs.SetString(PREFS_KEY, json);
    }

    /// <summary>
    /// Entries with an empty pending or item identifier are ignored. There is no check for an entry
    /// with the same pending identifier, so duplicates can be stored.
    /// </summary>
    public void AddPendingItem(string pendingIdentifier, string identifier, int amount, PendingType rewardSource, PlayerReward.Reward rewardType)
    {
        if (string.IsNullOrEmpty(pendingIdentifier) || string.IsNullOrEmpty(identifier))
        {
            return;
        }

        pendingItems.Add(new PendingItem(pendingIdentifier, identifier, rewardSource, rewardType, amount));
        SavePendingItems();
    }

    /// <summary>
    /// Removes only the first entry whose pending identifier matches, and saves only when an entry
    /// was actually removed.
    /// </summary>
    public void RemovePendingItem(string pendingIdentifier)
    {
        if (pendingItems.Count == 0)
        {
            return;
        }

        if (string.IsNullOrEmpty(pendingIdentifier))
        {
            return;
        }

        int index = pendingItems.FindIndex(pending => pending.pendingIdentifier == pendingIdentifier);
        if (index >= 0)
        {
            pendingItems.RemoveAt(index);
            SavePendingItems();
        }
    }
    
    public void RemovePendingItemsOfType(PendingType pendingType)
    {
        // Get all of the pending items in that match the specific pending reward type
        List<PendingItem> matchingPendingItems = pendingItems.Where(pending => pending != null && pending.rewardSource == pendingType).ToList();
        if (matchingPendingItems.Count == 0)
        {
            return;
        }

        // Remove the pending items
        int index;
        // The loop walks the snapshot taken above rather than pendingItems, because removing from
        // a List while enumerating it with foreach throws.
        foreach (PendingItem pendingItem in matchingPendingItems)
        {
            if (pendingItem == null)
            {
                continue;
            }

            index = pendingItems.FindIndex(pending => pending != null && pending.pendingIdentifier == pendingItem.pendingIdentifier);
            if (index >= 0)
            {
                pendingItems.RemoveAt(index);
            }
        }
        
        // Saves once after all removals instead of once per entry.
        SavePendingItems();
    }
}

/// <summary>
/// Compares by item identifier only. An entry with an empty identifier is never equal to anything,
/// not even to itself.
/// </summary>
public class PendingItemComparer : IEqualityComparer<PendingItem>
{
    public bool Equals(PendingItem pendingItem, PendingItem otherPendingItem)
    {
        return !string.IsNullOrEmpty(pendingItem.identifier) && !string.IsNullOrEmpty(otherPendingItem.identifier) && pendingItem.identifier == otherPendingItem.identifier;
    }

    public int GetHashCode(PendingItem pendingItem)
    {
        return pendingItem.GetHashCode();
    }
}

[Serializable]
public class PendingItem
{
    public string pendingIdentifier;

    /// <summary>
    /// Item identifier, read as a hardware, kitty, furniture, hat or treat id depending on
    /// rewardType. For cats, a leading C marks a common kitty.
    /// </summary>
    public string identifier;

    public int amount;

    public PendingManager.PendingType rewardSource;

    public PlayerReward.Reward rewardType;

    public string date;

    /// <summary>
    /// Parameter order differs from AddPendingItem: here amount comes last and defaults to 1.
    /// </summary>
    public PendingItem(string pendingIdentifier, string identifier, PendingManager.PendingType rewardSource, PlayerReward.Reward rewardType, int amount = 1)
    {
        this.pendingIdentifier = pendingIdentifier;
        this.identifier = identifier;
        this.rewardSource = rewardSource;
        this.rewardType = rewardType;
        this.amount = amount;

        date = DateTime.Now.ToString();
    }

    /// <summary>
    /// Like every Get...Reward method, this returns null unless rewardType is its own kind. Each
    /// built reward carries this entry's pending identifier in place of its own.
    /// </summary>
    public CoinReward GetCoinReward()
    {
        if (rewardType != PlayerReward.Reward.Coins)
        {
            return null;
        }

        CoinReward coinReward = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, amount));
        coinReward.OverrideUniqueIdentifier(pendingIdentifier);
        
        return coinReward;
    }

    public GemReward GetGemReward()
    {
        if (rewardType != PlayerReward.Reward.Gems)
        {
            return null;
        }

        GemReward gemReward = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, amount));
        gemReward.OverrideUniqueIdentifier(pendingIdentifier);
        
        return gemReward;
    }

    public XPReward GetXPReward()
    {
        if (rewardType != PlayerReward.Reward.XP)
        {
            return null;
        }

        XPReward xpReward = new XPReward(new PlayerReward(PlayerReward.Reward.XP, amount));
        xpReward.OverrideUniqueIdentifier(pendingIdentifier);
        
        return xpReward;
    }

    public CandyReward GetCandyReward()
    {
        if (rewardType != PlayerReward.Reward.Candy)
        {
            return null;
        }

        // The amount goes both into the PlayerReward and in as a separate argument. With no
        // current special event, the candy keeps the category set by its constructor.
        CandyReward candyReward = new CandyReward(new PlayerReward(PlayerReward.Reward.Candy, amount), amount);

        // Get the special event the candy is for
        SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;
        
        if (specialEvent != null)
        {
            // Override the reward category based on the special event
            candyReward.EventCategory = specialEvent.EventCategory;
        }

        candyReward.OverrideUniqueIdentifier(pendingIdentifier);

        return candyReward;
    }        

    public HardwareReward GetHardwareReward()
    {
        if (rewardType != PlayerReward.Reward.Hardware)
        {
            return null;
        }

        // An identifier that HardwareManager does not know gives null rather than a reward with no
        // item.
        MaterialItem materialItem = HardwareManager.Instance.GetHardwareItem(identifier);
        if (materialItem == null)
        {
            return null;
        }

        HardwareReward hardwareReward = new HardwareReward(new PlayerReward(PlayerReward.Reward.Hardware, amount), materialItem);
        hardwareReward.OverrideUniqueIdentifier(pendingIdentifier);

        return hardwareReward;
    }

    private bool IsCommonKitty
    {
        get
        {
            return !string.IsNullOrEmpty(identifier) && identifier.StartsWith("C");
        }
    }

    /// <summary>
    /// Common kitties skip the KittyManager lookup, so their reward gets a null kitty item and is
    /// flagged with IsCommon. The count is fixed at 1 whatever amount holds.
    /// </summary>
    public CatReward GetCatReward()
    {
        if (rewardType != PlayerReward.Reward.Cat)
        {
            return null;
        }

        KittyItem kittyItem = null;
        if (!IsCommonKitty)
        {
            kittyItem = KittyManager.Instance.GetKittyItem(identifier);
        }

        CatReward catReward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1), kittyItem, PanelManager.Instance.ScalarParent);
        catReward.OverrideUniqueIdentifier(pendingIdentifier);
        catReward.IsCommon = IsCommonKitty;

        return catReward;
    }

    public FurnitureReward GetFurnitureReward()
    {
        if (rewardType != PlayerReward.Reward.Furniture)
        {
            return null;
        }

        // Get the furniture item based on its identifier
        ShopFurnitureItem shopFurnitureItem = ItemManager.Instance.ShopItems.FirstOrDefault(x => x.ItemId == identifier) as ShopFurnitureItem;
        // The first shop item with this id is converted with as, so both a missing id and a
        // non-furniture item give null. Furniture and hat rewards also count 1 and ignore amount.
        if (shopFurnitureItem == null)
        {
            return null;
        }

        // Create a new furniture reward
        FurnitureReward furnitureReward = new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 1), shopFurnitureItem);
        furnitureReward.OverrideUniqueIdentifier(pendingIdentifier);
        furnitureReward.Parent = PanelManager.Instance.ScalarParent;

        return furnitureReward;
    }    

    public HatReward GetHatReward()
    {
        if (rewardType != PlayerReward.Reward.Hat)
        {
            return null;
        }

        // Get the hat item based on its identifier
        ShopHatItem shopHatItem = HatManager.Instance.HatItems.FirstOrDefault(x => x.ItemId == identifier);
        if (shopHatItem == null)
        {
            return null;
        }

        // Create a new hat reward
        HatReward hatReward = new HatReward(new PlayerReward(PlayerReward.Reward.Hat, 1), shopHatItem);
        hatReward.OverrideUniqueIdentifier(pendingIdentifier);
        hatReward.Parent = PanelManager.Instance.ScalarParent;

        return hatReward;
    }

    public TreatReward GetTreatReward()
    {
        if (rewardType != PlayerReward.Reward.Treat)
        {
            return null;
        }

        // Get the treat item based on its identifier
        Treat treat = PlayerTreats.Instance.GetTreat(identifier);
        // Gives null when PlayerTreats has no treat with this identifier. Unlike hats and
        // furniture, a treat reward does use amount.
        if (treat == null)
        {
            return null;
        }

        // Create a new treat reward
        TreatReward treatReward = new TreatReward(new PlayerReward(PlayerReward.Reward.Treat, amount), treat);
        treatReward.OverrideUniqueIdentifier(pendingIdentifier);

        return treatReward;
    }
}
