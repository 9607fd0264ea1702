/*
 * Fills a shop preview cell for a furniture item, a hat or a custom kitty by turning child widgets
 * on or off and setting their text, image colour and main button. Each configure method clears the
 * inherited item image, loads the new sprite and picks the silhouette or normal colour. It then
 * sets the location, availability, XP, new and locked widgets. Ownership comes from
 * ItemManager.Instance, and player level, story and quest state come from BetterSingleton
 * instances. The furniture path is layered: early steps show the main button and later special
 * cases can only hide it, so any rule that hides it wins.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class StorePreviewCell : InventoryShopPanelPreviewCell
{
    [SerializeField]
    private ManagedImage locationImage;

    [SerializeField]
    private TextMeshProUGUI locationFound;

    [SerializeField]
    private TextMeshProUGUI availableText;

    [SerializeField]
    private Image availabilityImage;
    [SerializeField]
    private Sprite outOfStockImage;
    [SerializeField]
    private Sprite soldOutImage;

    [SerializeField]
    private Image xpImage;

    [SerializeField]
    private TextMeshProUGUI xpMultiplier;

    [SerializeField]
    private RectTransform lockedGroup;

    [SerializeField]
    private TextMeshProUGUI lockedText;

    [SerializeField]
    private TextMeshProUGUI newItem;

    /// <summary>
    /// Hides every widget, including the inherited title, info text, main button and item image.
    /// The configure methods switch back on what they need.
    /// </summary>
    public void Clear()
    {
        // hide everything.
        locationImage.gameObject.SetActive(false);
        locationFound.gameObject.SetActive(false);
        availableText.gameObject.SetActive(false);
        availabilityImage.gameObject.SetActive(false);
        xpImage.gameObject.SetActive(false);
        xpMultiplier.gameObject.SetActive(false);
        newItem.gameObject.SetActive(false);
        lockedGroup.gameObject.SetActive(false);
        mainButton.gameObject.SetActive(false);
        xpImage.gameObject.SetActive(false);
        infoText.gameObject.SetActive(false);
        SetItemImageEnabled(false);
        previewTitle.gameObject.SetActive(false);
    }

    /// <summary>
    /// True only for a non-null, unowned, findable item whose special-event flag equals
    /// includeSpecialEventItems. A missing ItemManager gives false. With the default argument,
    /// event items never match.
    /// </summary>
    static bool IsOwnedFindable(ShopFurnitureItem shopFurnitureItem, bool includeSpecialEventItems = false)
    {
        return shopFurnitureItem != null 
            && ItemManager.Instance != null
            && !ItemManager.Instance.GetItemOwned(shopFurnitureItem)
            && shopFurnitureItem.IsFindable
            && shopFurnitureItem.IsSpecialEventItem == includeSpecialEventItems;
    }

    /// <summary>
    /// A missing item or a missing ItemManager counts as not owned.
    /// </summary>
    static bool IsOwned(ShopFurnitureItem shopFurnitureItem)
    {
        return shopFurnitureItem != null 
            && ItemManager.Instance != null
            && ItemManager.Instance.GetItemOwned(shopFurnitureItem);
    }

    static bool IsFindable(ShopFurnitureItem shopFurnitureItem)
    {
        return shopFurnitureItem != null
            && shopFurnitureItem.IsFindable;
    }

    /// <summary>
    /// A null item passes the ownership test but fails IsFindable, so the last test never
    /// dereferences it. If ItemManager is missing, a findable non-event item is treated as unowned
    /// and is shown as a silhouette.
    /// </summary>
    static bool ShouldShowSilhouete(ShopFurnitureItem shopFurnitureItem)
    {
        return !IsOwned(shopFurnitureItem)
            && IsFindable(shopFurnitureItem)
            && !shopFurnitureItem.IsSpecialEventItem;
    }

    public void ConfigureCellForFurnitureItem(ShopFurnitureItem item)
    {
        previewTitle.text = item.ItemName;

        ClearItemImage();
        SetItemImage(ManagedSprite.GetParameterWrapper(item), true, true);
        bool sOwnedFindable = IsOwnedFindable(item, false);
        bool sUnowned = !IsOwned(item);

        bool sShowSilhouete = ShouldShowSilhouete(item);
        SetItemImageColour(sShowSilhouete);

        // Hide any info panels
        bool first = true;
        // A location row appears when the item has a location or is findable. A findable item with
        // no Location still gets the row, with empty text and no icon.
        bool showLocation = item != null && (item.Location != null || item.IsFindable);
        {
            locationImage.gameObject.SetActive(showLocation);
            locationFound.gameObject.SetActive(showLocation);
            infoText.gameObject.SetActive(false);
        }

        if (showLocation)
        {
            // Story-quest findables show centred text with no location icon, and the text names
            // the story chain when one is found for the item.
            if (item.StoryQuestFindable)
            {
                StoryChain lChain = BetterSingleton<StoryChainController>.Instance.FindChainForFindable(item);

                first = false;

                locationImage.gameObject.SetActive(false);
                locationFound.alignment = TextAlignmentOptions.Center;
                if (lChain != null)
                {
                    locationFound.text = string.Format(
                        Translation.Get("Panels/ShopPanel/ItemFound/StoryQuestChain/Text"),
                        lChain.DisplayName);
                }
                else
                {
                    locationFound.text = Translation.Get("Panels/ShopPanel/ItemFound/StoryQuest/Text");
                }
            }
            else
            {
                availableText.gameObject.SetActive(false);
                locationImage.gameObject.SetActive(true);

                if (item.Location != null)
                {
                    locationImage.SetSprite(ManagedSprite.GetParameterWrapper(item.Location, false, SpriteManager.TransparentSprite));
                    locationFound.text = string.Format(Translation.Get("Panels/ShopPanel/ItemFound/AtLocation/Text"), item.Location.NameText);
                }
                else
                {
                    locationImage.gameObject.SetActive(false);
                    locationFound.text = string.Empty;
                }

                locationFound.alignment = TextAlignmentOptions.MidlineLeft;
            }
        }
        else
        {
            availableText.gameObject.SetActive(false);
        }

        // A multiplier of 15 shows "+15%". Zero or below hides both the icon and the label, and
        // the text becomes "0%".
        bool hasXP = item.XpMultiplier > 0;
        // Configuring xp multiplier if it has one.
        xpImage.gameObject.SetActive(hasXP);
        xpMultiplier.gameObject.SetActive(hasXP);
        xpMultiplier.text = hasXP ? string.Format("+{0}%", item.XpMultiplier) : "0%";

        // Configure the availability image - only purchaseable
        bool lOwned = ItemManager.Instance.GetItemOwned(item);
        // Shown only when the item is owned and its count equals Quantity. The out-of-stock sprite
        // wins when MinimumLevel is above the player's level and dailyRewardUnlocked is set. For
        // example, an owned item at 3 of Quantity 3 with MinimumLevel 10 shows out-of-stock at
        // player level 8 and sold-out at level 12.
        availabilityImage.gameObject.SetActive(lOwned && item.GetCount() == item.Quantity);
        if (lOwned)
        {
            if (item.MinimumLevel > BetterSingleton<PlayerLevel>.Instance.Level.Value && item.dailyRewardUnlocked)
            {
                availabilityImage.sprite = outOfStockImage;
            }
            else if (item.GetCount() == item.Quantity)
            {
                availabilityImage.sprite = soldOutImage;
            }
        }

        // if the item is new, show it being new.
        newItem.gameObject.SetActive(item.IsNew);

        // Check the level requirement.
        if (item.ItemLocked && first)
        {
            // Locked items that are not story-quest findables show "Level N" using the translated
            // term. They are also forced to the silhouette colour, whatever the ownership test
            // chose.
            lockedGroup.gameObject.SetActive(true);
            lockedText.text = string.Format("{0} {1}", Translation.Get("Panels/Common/Term/Level"), item.MinimumLevel);

            SetItemImageColour(true);
        }
        else
        {
            lockedGroup.gameObject.SetActive(false);
        }

        // Configure buttons.
        mainButton.gameObject.SetActive(true);
        previewTitle.gameObject.SetActive(true);
        // Unowned items with a location row get an Explore label, usable only while
        // PlayerKitties.SirHerbertSherbet is not null. Every other item shows its cost and is
        // usable at this point.
        if (!ItemManager.Instance.GetItemOwned(item) && showLocation)
        {
            mainButton.SetText(Translation.Get("Panels/Common/Term/Explore"));
            mainButton.Interactable = BetterSingleton<PlayerKitties>.Instance.SirHerbertSherbet != null;
        }
        else
        {
            mainButton.SetText(item.ItemCost.CostString);
            mainButton.Interactable = true;
        }

        // Now we check for special cases.
        // First story quest items
        bool lStoryQuestFindable = item.StoryQuestFindable;

        // Only the quest returned by GetFirstActiveQuestOfType is checked, and its FurnitureID
        // must equal this item's id for the button to stay.
        if(lStoryQuestFindable)
        {
            // Hide the button on story quest find-ables until we have completed the required quest.
            var lFurniQuest = BetterSingleton<KittyQuestManager>.Instance.GetFirstActiveQuestOfType<AcquireFurnitureQuestFactory.AcquireFurnitureQuest>();
            if (lFurniQuest != null && lFurniQuest.FurnitureID == item.ItemId)
            {
                // If the player has this active quest, let them purchase the item.
                lStoryQuestFindable = false;
            }
        }

        if (lStoryQuestFindable && !lOwned)
        {
            // Unowned story-quest items without that quest get no button.
            mainButton.gameObject.SetActive(false);
        }

        // Next check if the item is even unlocked.
        if (item.ItemLocked && !showLocation)
        {
            // Locked items without a location row can be neither bought nor explored, so the
            // button is hidden.
            mainButton.gameObject.SetActive(false);
        }

        // Lastly check if they own the item but don't have any locations to get more.
        //	 This would cover cases like the legacy furniture items options and whether or not soldout are available.
        if (ItemManager.Instance.GetItemOwned(item) && item.GetCount() >= item.Quantity && (item.IsFindable && !item.IsSpecialEventItem))
        {
            // Owned, findable, non-event items at or above their Quantity have no way to get more.
            // For example, 2 of Quantity 2 hides the button.
            mainButton.gameObject.SetActive(false);
        }
        SetItemImageEnabled(true);
        previewTitle.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hats never use the location, availability or new widgets. The XP label shows XpPercent with
    /// no plus sign, such as "10%". A locked hat loses its button and shows the level badge. An
    /// exploration reward then brings the button back with an Explore label, not interactable while
    /// locked, and hides the badge. A locked exploration hat therefore shows a disabled Explore
    /// button and no level.
    /// </summary>
    public void ConfigureCellForHatItem(ShopHatItem item)
    {
        previewTitle.text = item.ItemName;

        // Setting the image using the utility class.
        ClearItemImage();
        SetItemImage(ManagedSprite.GetParameterWrapper(item), true, true);
        SetItemImageColour(StoreHatCell.HideWithSilouette(item));

        // Configure cell features
        locationImage.gameObject.SetActive(false);
        locationFound.gameObject.SetActive(false);
        availableText.gameObject.SetActive(false);
        availabilityImage.gameObject.SetActive(false);
        xpImage.gameObject.SetActive(false);
        xpMultiplier.gameObject.SetActive(false);
        newItem.gameObject.SetActive(false);
        lockedGroup.gameObject.SetActive(false);

        // Configure Main button and its functions
        mainButton.gameObject.SetActive(true);
        mainButton.Interactable = true;
        mainButton.SetText(item.ItemCost.CostString);

        xpImage.gameObject.SetActive(true);
        xpMultiplier.gameObject.SetActive(true);
        xpMultiplier.text = string.Format("{0}%", item.XpPercent);
        infoText.text = string.Empty;
        infoText.gameObject.SetActive(true);
        SetItemImageEnabled(true);
        previewTitle.gameObject.SetActive(true);

        // Configure for a locked item
        if (item.ItemLocked)
        {
            lockedGroup.gameObject.SetActive(true);
            lockedText.text = string.Format("{0} {1}", Translation.Get("Panels/Common/Term/Level"), item.MinimumLevel);

            mainButton.gameObject.SetActive(false);
        }

        // Configure for exploration after locked was checked
        if (item.ExplorationReward)
        {
            mainButton.SetText(Translation.Get("Panels/Common/Term/Explore"));
            mainButton.gameObject.SetActive(true);
            mainButton.Interactable = !item.ItemLocked;
            lockedGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Kitties are never drawn as silhouettes or shown as locked. The multiplier comes from
    /// KittyManager's entry for catId. The main button is enabled, but its text is not set here, so
    /// it keeps its previous label.
    /// </summary>
    public void ConfigureForKittyItem(CustomKittyAttributes kitty)
    {
        previewTitle.text = kitty.Name;
        ClearItemImage();

        // Setting the image using the utility class.
        SetItemImage(ManagedSprite.GetParameterWrapper(kitty), true, true);
        SetItemImageColour(false);

        // Configure cell features
        locationImage.gameObject.SetActive(false);
        locationFound.gameObject.SetActive(false);
        availableText.gameObject.SetActive(false);
        availabilityImage.gameObject.SetActive(false);
        xpImage.gameObject.SetActive(false);
        xpMultiplier.gameObject.SetActive(false);
        newItem.gameObject.SetActive(false);
        lockedGroup.gameObject.SetActive(false);

        // Configure Main button and its functions
        mainButton.gameObject.SetActive(true);
        mainButton.Interactable = true;
        xpImage.gameObject.SetActive(true);
        xpMultiplier.gameObject.SetActive(true);
        xpMultiplier.text = string.Format("{0}%", KittyManager.Instance.GetKittyItem(kitty.catId).Multiplier);
        infoText.gameObject.SetActive(false);
        SetItemImageEnabled(true);
        previewTitle.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets the kitty image only after the current frame has finished rendering.
    /// </summary>
    private IEnumerator LoadCatSprite(CustomKittyAttributes kitty)
    {
        yield return new WaitForEndOfFrame();

        SetItemImage(ManagedSprite.GetParameterWrapper(kitty), true, true);
    }
}
