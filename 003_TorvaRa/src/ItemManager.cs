/*
 * Tracks, for each shop item id, how many copies the player owns, how many are placed in the
 * house, and when one was last acquired, each in a preference dictionary. Owned counts include
 * placed copies: SetItemPlaced raises ownership when placing more copies than are owned, and
 * RemoveItemOwned never drops ownership below the placed count. SetItemOwned is the one path that
 * adds copies, and it raises onItemOwned. The catalogue queries filter the serialized shopItems
 * list by type, findability and the premium, special and starting flags. The special offer methods
 * grant the coffin or sleigh once and report it to analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;

/// <summary>
/// The catalogue of shop items and how many of each the player owns and has placed in the house.
/// Copies owned but not placed are in storage.
/// </summary>
public class ItemManager : Singleton<ItemManager>
{
    public enum ItemCategories
    {
        Furniture,
        Clothes,
        Hat
    }

    /// <summary>
    /// Any and WallItems stay last: the store's tabs are these values in order without Findable,
    /// and Any and WallItems get no tab.
    /// </summary>
    public enum FurnitureSubCategories
    {
        Seating,
        Findable,
        WallItems,
        Any
    }

    public enum ClothingSubCategories
    {
    }

    public delegate void ItemOwnedDelegate(ShopItem item);
    /// <summary>
    /// Raised by SetItemOwned when notify is true, including when placing an item or a special
    /// offer adds copies.
    /// </summary>
    public event ItemOwnedDelegate onItemOwned;

    [SerializeField]
    private List<ShopItem> shopItems = new List<ShopItem>();

    [Header("Special Offer Furniture")]
    [SerializeField]
    private ShopFurnitureItem santaSleigh;
    [SerializeField]
    private ShopFurnitureItem coffin;

    private const string ownedCountKey = "ItemManager_OwnedCount_";
    /// <summary>
    /// The three dictionaries are keyed by ItemId; the counts are built with a default of 0 and the
    /// purchase dates with DateTime.MinValue.
    /// </summary>
    private readonly ObservablePrefDictionary<ObservablePrefInt, int> ownedCountDict = new ObservablePrefDictionary<ObservablePrefInt, int>(ownedCountKey, 0);
    private const string placedCountKey = "ItemManager_PlacedCount_";
    private readonly ObservablePrefDictionary<ObservablePrefInt, int> placedCountDict = new ObservablePrefDictionary<ObservablePrefInt, int>(placedCountKey, 0);
    private const string purchaseDateKey = "ItemManager_PurchaseDate_";
    private readonly ObservablePrefDictionary<ObservablePrefDateTime, DateTime> purchaseDateDict = new ObservablePrefDictionary<ObservablePrefDateTime, DateTime>(purchaseDateKey, DateTime.MinValue);

    public List<ShopItem> ShopItems => shopItems;
    public ShopFurnitureItem SantaSleigh => santaSleigh;

    /// <summary>
    /// The special offer item waiting to be introduced once its panel closes.
    /// </summary>
    public ShopItem SelectedItem { get; set; }

    public static ShopItem GetShopItem(string itemId)
    {
        // Returns null when the manager does not exist yet, so callers need no Instance check of
        // their own.
        if (Instance == null || string.IsNullOrEmpty(itemId))
        {
            return null;
        }

        return Instance.shopItems.FirstOrDefault(item => item != null && item.ItemId == itemId);
    }

    #region Ownership
    public bool GetItemOwned(ShopItem item)
    {
        return item != null && GetItemOwned(item.ItemId);
    }

    public bool GetItemOwned(string itemId)
    {
        if (string.IsNullOrEmpty(itemId))
        {
            return false;
        }

        // Placed copies count as owned, so a placed item reads as owned.
        return ownedCountDict[itemId].Value > 0;
    }

    public int GetItemOwnedCount(ShopItem item)
    {
        if (item == null)
        {
            return 0;
        }

        return ownedCountDict[item.ItemId].Value;
    }

    public bool GetItemPlaced(ShopItem item)
    {
        return GetItemPlacedCount(item) > 0;
    }

    public int GetItemPlacedCount(ShopItem item)
    {
        if (item == null)
        {
            return 0;
        }

        return placedCountDict[item.ItemId].Value;
    }

    public void SetItemOwned(ShopItem item, int count = 1, bool notify = true)
    {
        if (item == null || count <= 0)
        {
            return;
        }

        // Adds to the count rather than setting it, and sets the purchase date to now each time
        // copies are added.
        ownedCountDict[item.ItemId].Value += count;
        SetItemPurchaseDate(item, DateTime.Now);

        if (notify && onItemOwned != null)
        {
            onItemOwned(item);
        }
    }

    /// <summary>
    /// Takes copies out of storage, as when they are given away; placed copies are not touched.
    /// </summary>
    public void RemoveItemOwned(ShopItem item, int count)
    {
        if (item == null || count <= 0)
        {
            return;
        }

        ObservablePrefInt ownedCount = ownedCountDict[item.ItemId];
        // Never drops below the placed count: owning 4 with 3 placed, removing 2 leaves 3, not 2.
        ownedCount.Value = Mathf.Max(GetItemPlacedCount(item), ownedCount.Value - count);
    }

    /// <summary>
    /// Placing a copy the player has no spare of makes it owned; storing a copy puts it back in
    /// storage.
    /// </summary>
    public void SetItemPlaced(ShopItem item, bool placed)
    {
        if (item == null)
        {
            return;
        }

        ObservablePrefInt placedCount = placedCountDict[item.ItemId];
        if (placed)
        {
            placedCount.Value++;
            int owned = GetItemOwnedCount(item);
            // E.g. owning 1 with 1 placed, placing another makes placed 2, so one copy is added
            // through SetItemOwned. That call also updates the date and raises onItemOwned.
            if (placedCount.Value > owned)
            {
                SetItemOwned(item, placedCount.Value - owned);
            }
        }
        else if (placedCount.Value > 0)
        {
            // Storing lowers only the placed count, so the copy stays owned and shows up in
            // storage; at 0 nothing changes.
            placedCount.Value--;
        }
    }

    public void SetItemPurchaseDate(ShopItem item, DateTime date)
    {
        if (item == null)
        {
            return;
        }

        purchaseDateDict[item.ItemId].Value = date;
    }

    public int TotalItemsOwned()
    {
        int total = 0;
        foreach (ShopItem item in shopItems)
        {
            // Counts every owned copy, placed or not.
            total += GetItemOwnedCount(item);
        }
        return total;
    }

    /// <summary>
    /// Items that can only be had once are placed straight away rather than bought again.
    /// </summary>
    public bool OneItemAllowed(ShopFurnitureItem item)
    {
        // A Quantity of 0 also counts as only one allowed.
        return item != null && item.Quantity <= 1;
    }
    #endregion

    #region Catalogue
    public List<ShopItem> AllItemsForSubCategory(FurnitureSubCategories subCategory, bool includePremium = true, bool includeSpecial = true)
    {
        // Store tabs never show findable furniture, and starting items are always included here.
        return shopItems
            .OfType<ShopFurnitureItem>()
            .Where(item => !item.IsFindable)
            .Where(item => subCategory == FurnitureSubCategories.Any || item.SubCategory == subCategory)
            .Where(item => IsIncluded(item, includePremium, includeSpecial, true))
            .Cast<ShopItem>()
            .ToList();
    }

    public List<ShopItem> AllItemsForSubCategory(ClothingSubCategories subCategory, bool includePremium = true, bool includeSpecial = true)
    {
        return shopItems
            .OfType<ShopClothesItem>()
            .Where(item => item.SubCategory == subCategory)
            .Where(item => IsIncluded(item, includePremium, includeSpecial, true))
            .Cast<ShopItem>()
            .ToList();
    }

    /// <summary>
    /// Furniture found while exploring rather than bought. Appearance items are the ones story
    /// quests hand out; unlock-anywhere items belong to no map location.
    /// </summary>
    public List<ShopItem> AllFindableItems(bool includePremium = true, bool includeSpecial = true, bool includeStarting = true, bool includeAppearance = true, bool includeUnlockAnywhere = true)
    {
        return shopItems
            .OfType<ShopFurnitureItem>()
            .Where(item => item.IsFindable)
            .Where(item => IsIncluded(item, includePremium, includeSpecial, includeStarting))
            .Where(item => includeAppearance || !item.StoryQuestFindable)
            .Where(item => includeUnlockAnywhere || item.Location != null)
            .Cast<ShopItem>()
            .ToList();
    }

    public List<ShopItem> AllPurchasableItems(bool includePremium = true, bool includeSpecial = true, bool includeStarting = true)
    {
        return shopItems
            .OfType<ShopFurnitureItem>()
            .Where(item => !item.IsFindable)
            .Where(item => IsIncluded(item, includePremium, includeSpecial, includeStarting))
            .Cast<ShopItem>()
            .ToList();
    }

    public List<ShopItem> AllItemsForMinimumLevel(int level, bool availableInStoreOnly = false)
    {
        // Returns only items whose minimum level equals level exactly, not those at or below it.
        return shopItems
            .Where(item => item != null && item.MinimumLevel == level)
            .Where(item => !availableInStoreOnly || item.AvailableInStore())
            .ToList();
    }

    /// <summary>
    /// Premium items come with in-app purchases, special ones belong to an event or Kitty
    /// Adventures, and starting ones are free.
    /// </summary>
    private bool IsIncluded(ShopItem item, bool includePremium, bool includeSpecial, bool includeStarting)
    {
        if (item == null)
        {
            return false;
        }

        ShopFurnitureItem furniture = item as ShopFurnitureItem;
        // Only furniture is checked for premium here; an item of another type passes this check.
        if (!includePremium && furniture != null && furniture.IapItem)
        {
            return false;
        }

        if (!includeSpecial && (item.IsSpecialEventItem || item.IsKittyAdventuresItem))
        {
            return false;
        }

        // A cost of 0 or less marks a starting item.
        if (!includeStarting && item.ItemCost.CostAmount <= 0)
        {
            return false;
        }

        return true;
    }

    public LocationItem FindLocationForItem(ShopItem item)
    {
        if (item == null)
        {
            return null;
        }

        if (LocationManager.Instance != null)
        {
            // The first location whose furniture rewards include the item wins. With no
            // LocationManager or no match, the item's own Location is returned.
            foreach (LocationItem location in LocationManager.Instance.Locations)
            {
                if (location != null && location.LocationFurniture.Any(reward => reward != null && reward.ShopItem == item))
                {
                    return location;
                }
            }
        }

        return item.Location;
    }
    #endregion

    #region Special offers
    public void AddCoffinToInventory(string source, string purchaseId, bool ignoreDialogues = false)
    {
        AddSpecialOfferItem(coffin, source, purchaseId);
    }

    public void AddCoffin(string source, string purchaseId, bool showUnlockPanel = false)
    {
        if (showUnlockPanel)
        {
            UnlockSpecialPanel unlockPanel = Instantiate(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Singleton<PanelManager>.Instance.ScalarParent);
            if (unlockPanel != null)
            {
                // The panel records the ownership itself.
                unlockPanel.ConfigureShopItem(coffin, true, false, false, true);
                unlockPanel.Show();
            }
            // Analytics are sent here because the panel, not this method, records ownership. The
            // report is made without the ownership check that AddSpecialOfferItem makes.
            ReportSpecialOfferItem(coffin, source, purchaseId);
            return;
        }

        AddSpecialOfferItem(coffin, source, purchaseId);
    }

    public void AddChristmasFurniture(string source, string purchaseId, bool ignoreDialogues = false)
    {
        AddSpecialOfferItem(santaSleigh, source, purchaseId);
    }

    private void AddSpecialOfferItem(ShopFurnitureItem item, string source, string purchaseId)
    {
        // An item that is already owned is neither granted again nor reported.
        if (item == null || GetItemOwned(item))
        {
            return;
        }

        // Adds one copy and, through SetItemOwned, raises onItemOwned.
        SetItemOwned(item);
        ReportSpecialOfferItem(item, source, purchaseId);
    }

    private void ReportSpecialOfferItem(ShopItem item, string source, string purchaseId)
    {
        // The keys are fixed, and item_name uses the item's unique-id name.
        var analytics = new Dictionary<string, object>
        {
            {"type", "Furniture"},
            {"item_name", item.ItemNameAsUniqueID},
            {"source", source},
            {"purchase_id", purchaseId},
        };
        MKAnalytics.ReportKittyEvent("special_offer_furniture_acquired", analytics);
    }

    /// <summary>
    /// The event cat tells the player about the furniture that came with it.
    /// </summary>
    public void IntroduceShopItem(KittyItem kitty, ShopItem item)
    {
        // Cleared first, even when the call returns early below.
        SelectedItem = null;

        if (kitty == null || item == null)
        {
            return;
        }

        // The dialogue term is per cat, built from its catId, and {furniture} in it is replaced by
        // the item's name.
        string term = string.Format("Cats/{0}/IntroduceShopItem", kitty.Attributes.catId);
        DialogueComponent dialogue = new DialogueComponent()
        {
            expression = DialoguePanel.Expressions.Happy,
            text = Translation.Get(term),
            term = term,
            keywords = new Translation.KeyWordReplacement[] {
                new Translation.KeyWordReplacement() { key = "{furniture}", value = item.ItemName }
            }
        };
        // The empty callback means nothing follows the dialogue.
        DialoguePanel.ShowDialogueWithKitty(kitty.Attributes, new DialogueComponent[] { dialogue }, () => { });
    }
    #endregion
}
