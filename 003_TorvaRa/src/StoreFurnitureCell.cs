/*
 * Drives one furniture cell in the store and inventory grids. Configure fills in the image, XP
 * bonus, new and map badges, price or level lock, and a stock badge from a ShopItem; a null item
 * gives a blank cell. Setting IsAvailable re-runs CalculateSoldStatus, which reads ownership and
 * placement from ItemManager and picks the out-of-stock or sold-out badge, so the item must be set
 * before that setter runs. Taps go to OnCellSelected, which passes the cell to the active
 * inventory or store panel and then calls the delegate given to Configure.
 */
using Common;
using ConfigurableStats;
using PlayerData;
using Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreFurnitureCell : InventoryShopPanelCell {
    [SerializeField]
    private TextMeshProUGUI priceText;
    [SerializeField]
    private TextMeshProUGUI lockedText;
    [SerializeField]
    private Image mapIcon;
    [SerializeField]
    private Image xpImage;
    [SerializeField]
    private TextMeshProUGUI xpMultiplier;
    [SerializeField]
    private ManagedImage availableImage;
    [SerializeField]
    private Image glowImage;
    [SerializeField]
    private TextMeshProUGUI newItem;
    private ShopItem item;

    public ShopItem Item { get { return item; } }
    public Image AvailableImage { get { return availableImage; } } 
    public Image GlowImage { get { return glowImage; } }
    public TextMeshProUGUI NewItem { get {  return newItem; } }

    private bool isUnlocked;
    private bool isPlaced;
    private bool available;
    /// <summary>
    /// Resource path prefix for badge sprites; for example the sold-out badge resolves to
    /// ShopBadges/Icon_SoldOut.
    /// </summary>
    private const string IconPrefix = "ShopBadges/Icon_";

    public bool IsAvailable
    {
        get { return available; }
        // Every assignment, even of the same value, re-runs CalculateSoldStatus so the badge
        // follows the new value.
        set { available = value; CalculateSoldStatus(); }
    }

    public override void OnCellSelected()
    {
        if (item == null)
        {
            return;
        }

        Panel activePanel = PanelManager.Instance.GetActivePanel();

        if (activePanel != null)
        {
            // Compares exact runtime types, so a subclass of either panel would not receive the
            // cell.
            if (activePanel.GetType() == typeof(InventoryPanel))
            {
                ((InventoryPanel)activePanel).CellPressed(this);
            }
            else if (activePanel.GetType() == typeof(StorePanel))
            {
                ((StorePanel)activePanel).CellPressed(this);
            }
        }

        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }
    }

    public void Configure(ShopItem item, OnCellSelectedDelegate cellSelected)
    {
        this.item = item;
        cellSelectedDelegate = cellSelected;

        SetItemImage(ManagedSprite.GetParameterWrapper(item, fallbackSprite: SpriteManager.TransparentSprite));

        itemImage.preserveAspect = true;

        UpdateMultiplier();

        // Counts as not owned when the ItemManager instance is missing or destroyed.
        bool isOwned = ItemManager.Instance && ItemManager.Instance.GetItemOwned(item);

        // the map icon is only for the cozy maps so make sure this is the case before showing it
        // Cozy maps are found when they dont have a cost
        if (glowImage != null)
        {
            glowImage.gameObject.SetActive(item != null && isOwned && item.ItemCost.CostAmount == 0);
        }

        // Dont need to do the rest of this if the item is the expansion, which are the variant of null items
        if (item == null)
        {
            ShowPriceText(false);
            SetItemImageColour(true);
            lockedText.text = string.Empty;
            lockedText.gameObject.SetActive(true);
            // Goes through the setter, but CalculateSoldStatus returns at once for a null item.
            IsAvailable = false;
            availableImage.gameObject.SetActive(false);
            availableImage.SetSpriteAsTransparent();
            newItem.gameObject.SetActive(false);
            mapIcon.gameObject.SetActive(false);
            return;
        }

        newItem.gameObject.SetActive(item.IsNew);
        mapIcon.gameObject.SetActive(item.ItemCost.CostAmount == 0);
       

        bool showPrice = !item.ItemLocked && item.Location == null;

        // For daily-reward items, a single placed copy below the item's minimum level hides the
        // price. Otherwise the price is forced on when the price text is not currently active,
        // which depends on the state left by an earlier Configure.
        if (item.dailyRewardUnlocked)
        {
            if (ItemManager.Instance.GetItemPlacedCount(item) == 1 && (int)BetterSingleton<PlayerLevel>.Instance.Level < item.MinimumLevel)
            {
                showPrice = false;
            }
            else if (!priceText.gameObject.activeInHierarchy)
            {
                showPrice = true;
            }
        }

        var furnItem = item as ShopFurnitureItem;
        bool isStoryQuest = furnItem != null && furnItem.StoryQuestFindable;

        bool showLocked = item.ItemLocked;
        if (showLocked && !isStoryQuest)
        {
            if (item.ItemCost.CostAmount != 0)
            {
                lockedText.text = $"{Translation.Get("Panels/Common/Term/Level")} {item.MinimumLevel}";
            }

            SetItemImageColour(true);
        }
        else
        {
            showLocked = false;
            SetItemImageColour(false);

            // Story-quest items are never shown as locked; their price shows only while fewer
            // copies are placed than owned, e.g. 1 placed of 2 owned shows it.
            if (isStoryQuest)
            {
                showPrice = ItemManager.Instance.GetItemPlacedCount(item) < ItemManager.Instance.GetItemOwnedCount(item);
            }
        }

        // Free items get no level label and show the lock only until owned, overriding the
        // story-quest and level checks above.
        if (item.ItemCost.CostAmount == 0)
        {
            lockedText.text = string.Empty;
            showLocked = !isOwned;
        }

        ShowPriceText(showPrice, item.ItemCost.CostString);
        lockedText.gameObject.SetActive(showLocked);

        // The field first holds whether the count has reached the quantity, then the setter stores
        // the opposite and runs CalculateSoldStatus. With Quantity 3 and count 3 the badge shows
        // and IsAvailable ends false, so an owned, placed item gets the sold-out sprite. With
        // count 1 the badge is hidden and stays hidden for non-location items.
        available = item.GetCount() >= item.Quantity;
        availableImage.gameObject.SetActive(available);
        IsAvailable = !available;
    }

    private void ShowPriceText(bool show = true, string text = "")
    {
        if (priceText != null)
        {
            priceText.gameObject.SetActive(show);
            priceText.text = text;
        }
    }

    private void UpdateMultiplier()
    {
        // An XpMultiplier of 15 shows +15%; zero or less hides both the icon and the text.
        bool hasMultiplier = item != null && item.XpMultiplier > 0;
        xpImage.gameObject.SetActive(hasMultiplier);
        xpMultiplier.gameObject.SetActive(hasMultiplier);

        xpMultiplier.text = hasMultiplier ? string.Format("+{0}%", item.XpMultiplier) : "0%";
    }

    // Are all we have unlocked is in use? 
    private void CalculateSoldStatus()
    {
        if (item == null)
        {
            return;
        }

        isUnlocked = ItemManager.Instance.GetItemOwned(item);
        isPlaced = ItemManager.Instance.GetItemPlaced(item);

        bool isLocation = item.Location != null;

        // Owned, placed and not available shows out-of-stock. It is upgraded to sold-out when the
        // count equals the quantity or the item has a location.
        if (isUnlocked && isPlaced && !IsAvailable)
        {
            availableImage.gameObject.SetActive(true);
            availableImage.SetSprite(OutOfStockSpriteResourcePath);

            if (item.GetCount() == item.Quantity || isLocation)
            {
                availableImage.SetSprite(SoldOutSpriteResourcePath);
            }
        }
        else
        {
            if (isLocation && isUnlocked && isPlaced)
            {
                availableImage.SetSprite(SoldOutSpriteResourcePath);
            }

            // Only a location item with a real, non-transparent badge sprite keeps the badge
            // visible here.
            if (!isLocation || AvailableImage.sprite == null || SpriteManager.IsTransparent(AvailableImage.sprite))
            {
                availableImage.gameObject.SetActive(false);
            }
        }

        // Daily-reward items above the player's level get the out-of-stock sprite, without
        // changing whether the badge is shown.
        if (item.MinimumLevel > BetterSingleton<PlayerLevel>.Instance.Level.Value && item.dailyRewardUnlocked)
        {
            availableImage.SetSprite(OutOfStockSpriteResourcePath);
        }
    }

    private string FurnitureAvailabilitySpriteResourcePath(string iconId, string iconPathPrefix = IconPrefix)
    {
        // An empty or null id gives an empty path rather than a bare prefix.
        if (string.IsNullOrEmpty(iconId))
        {
            return string.Empty;
        }
        return $"{iconPathPrefix}{iconId}";
    }
    private string OutOfStockSpriteResourcePath { get { return FurnitureAvailabilitySpriteResourcePath("OutOfStock"); } }
    private string SoldOutSpriteResourcePath { get { return FurnitureAvailabilitySpriteResourcePath("SoldOut"); } }
}
