/*
 * Drives the furniture and clothing shop panel. Showing it builds one tab button per sub-category,
 * selecting a tab fills a scrolling list of item buttons, and selecting an item fills the detail
 * area and sets the main button's label. OnShow calls CategorySelected, which runs FillTabs, which
 * calls TabButtonSelected, which starts the FillItemsIE coroutine, which in turn selects an item
 * through ItemButtonSelected. MainButtonPressed then buys, places, locates or explores for that
 * selected item, and the mainButtonPressed flag lets one press start only one action. Tutorial
 * code can lock buttons, pulse the main button or show a tapping hand, and OnHide resets those
 * settings, the delegates and the built buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class ShopPanel : Panel
{
    /// <summary>
    /// Set by ShowWithCompletion and invoked once by PurchaseItemIE after a successful purchase,
    /// which then clears it.
    /// </summary>
    public delegate void CompletionDelegate();

    public delegate void OnShowDelegate();

    public delegate void OnTabSelectedDelegate(int tab);

    public delegate void OnItemSelected(ShopItem item);

    /// <summary>
    /// ClearItems destroys every child of this transform, so it must hold only item buttons.
    /// </summary>
    [SerializeField]
    private Transform itemButtonParent;

    /// <summary>
    /// ClearTabs destroys every child of this transform, so it must hold only tab buttons.
    /// </summary>
    [SerializeField] private Transform tabButtonParent;
    [SerializeField] private KittyTextButton mainButton;
    [SerializeField] private KittyButton watchAdButton;
    [SerializeField] private Image selectedItemImage;
    [SerializeField] private TextMeshProUGUI categoryTitle;
    [SerializeField] private TextMeshProUGUI selectedItemTitle;
    [SerializeField] private Image locationImage;
    [SerializeField] private TextMeshProUGUI locationFound;
    [SerializeField] private Image xpImage;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private TextMeshProUGUI xpMultiplier;

    [SerializeField] private StoreButton storeButtonPrefab;
    [SerializeField] private StoreTabButton storeTabButtonPrefab;

    [SerializeField]
    private Transform tabArrowIndicators;

    private Animator tabArrowIndicatorsAnimator;

    /// <summary>
    /// Item buttons in sorted display order, built by FillItemsIE; stays null until ClearItems
    /// first runs.
    /// </summary>
    private List<StoreButton> itemButtons;
    /// <summary>
    /// The item button whose item Update, CheckAdAvailability, the ad reward and MainButtonPressed
    /// all act on.
    /// </summary>
    private StoreButton selectedButton;
    private List<StoreTabButton> tabButtons;
    private StoreTabButton selectedTabButton;
    /// <summary>
    /// Item a caller asked to show; FillTabs opens its tab and FillItemsIE highlights its button.
    /// OnHide sets it back to null.
    /// </summary>
    private ShopItem selectedShopItem;
    /// <summary>
    /// Read by FillItemsIE when it builds a list, so setting them affects the next fill; OnHide
    /// clears both.
    /// </summary>
    private bool lockItemButtons, lockTabButtons;

    /// <summary>
    /// Any means no tab has been chosen yet; TabButtonSelected records each chosen tab here so
    /// FillTabs can reopen it.
    /// </summary>
    private ItemManager.FurnitureSubCategories previousTabCategory = ItemManager.FurnitureSubCategories.Any;

    /// <summary>
    /// OnShow invokes onShowDelegate once and then clears it; OnHide clears the tab and item
    /// delegates.
    /// </summary>
    public CompletionDelegate completionDelegate;
    public OnShowDelegate onShowDelegate;
    public OnTabSelectedDelegate TabSelectedDelegate;
    public OnItemSelected ItemSelectedDelegate;

    public KittyButton MainButton { get { return mainButton; } }

    /// <summary>
    /// While true, ItemButtonSelected leaves the main button's Interactable state alone.
    /// </summary>
    private bool buyButtonLocked;
    /// <summary>
    /// Set when MainButtonPressed opens the map for an item; BackToShopFromExplore and
    /// UnloadSelectedImage read it.
    /// </summary>
    public bool explore;
    /// <summary>
    /// Number of furniture tabs that hold new items: ShowNewBadgeOnTabs adds at most one per tab,
    /// ClearNewTagOnItems subtracts one per tab it clears. Zero turns the HUD shop notification
    /// off.
    /// </summary>
    private int newTabCount = 0;

    /// <summary>
    /// Rebuilds the tab row for the category, which in turn selects a tab and fills its items.
    /// </summary>
    public void CategorySelected(ItemManager.ItemCategories category)
    {
        MKLog.Log("Category Selected: " + category.ToString());
        FillTabs(category);
    }

    public void ShowDefault()
    {
        Show();
    }

    /// <summary>
    /// The item is stored before Show so OnShow opens that item's category and tab.
    /// </summary>
    public void ShowWithSelectedItem(ShopItem shopItem)
    {
        selectedShopItem = shopItem;
        Show();
    }

    /// <summary>
    /// Does not refresh anything; the item is used by the next tab or item fill.
    /// </summary>
    public void SetSelectedItem(ShopItem shopItem)
    {
        selectedShopItem = shopItem;
    }

    /// <summary>
    /// Takes effect on the next FillItemsIE and lasts until OnHide.
    /// </summary>
    public void LockItemButtons()
    {
        lockItemButtons = true;
    }

    public void LockTabButtons()
    {
        lockTabButtons = true;
    }

    /// <summary>
    /// Sets Interactable only when the list holds more than index + 1 tabs; with five tabs, indexes
    /// 0 to 3 pass the check.
    /// </summary>
    public void UnlockTabIndex(int index)
    {
        if (tabButtons != null && tabButtons.Count > index + 1)
        {
            tabButtons[index].Interactable = true;
        }
    }

    /// <summary>
    /// Re-enables every shown button whose Item equals the given item.
    /// </summary>
    public void UnlockShopItem(ShopItem item)
    {
        foreach (StoreButton button in itemButtons)
        {
            if (button.Item == item)
            {
                button.Interactable = true;
            }
        }
    }

    /// <summary>
    /// The pulse stays on until OnHide switches it off.
    /// </summary>
    public void PulseMainButton()
    {
        mainButton.Pulsing = true;
    }

    /// <summary>
    /// At most one tutorial hand is kept; KillHand removes the old one before each new hand is
    /// made.
    /// </summary>
    private TutorialHand tutorialHand;
    public void ShowFTUHandOnMainButton()
    {
        KillHand();
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(mainButton.transform as RectTransform, 0.3f);
        tutorialHand.LoopDelay = 3.0f;
    }

    /// <summary>
    /// Places the hand over the tab's icon and, unlike the other hands, also gives it an override
    /// canvas.
    /// </summary>
    public void ShowFTUHandOnTab(int tabIndex)
    {
        if (tabButtons == null || tabButtons.Count == 0) return;

        StoreTabButton tabButton = tabButtons[tabIndex];
        if (tabButton == null) return;
        
        KillHand();
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(tabButton.TabIcon.transform as RectTransform, 0.3f);
        PawManager.AddOverrideCanvas(tutorialHand.gameObject, 3);
        tutorialHand.LoopDelay = 3.0f;
    }

    /// <summary>
    /// Points the hand at the first shown button for the item; does nothing if that item is not in
    /// the current list.
    /// </summary>
    public void PlayTapOnShopItem(ShopItem item)
    {
        foreach (StoreButton button in itemButtons)
        {
            if (item == button.Item)
            {
                KillHand();
                tutorialHand = PawManager.Instance.PlayTapHandOnUI(button.transform as RectTransform, 0.3f);
                tutorialHand.LoopDelay = 3.0f;
                break;
            }
        }
    }

    /// <summary>
    /// finaliseItems is stored so that OnHide can call EditTouchComplete to match the FinaliseItems
    /// call made here.
    /// </summary>
    public void ShowWithCompletion(CompletionDelegate completionDelegate = null, bool finaliseItems = false)
    {
        this.completionDelegate = completionDelegate;
        Show();

        this.finaliseItems = finaliseItems;
        if (finaliseItems)
        {
            ItemPlacement.Instance.FinaliseItems();
        }
    }

    /// <summary>
    /// Runs every frame but only changes anything when the selected item has already been placed,
    /// updating the main button label and the sold-out state.
    /// </summary>
    private void Update()
    {
        if ((selectedButton == null) || (selectedButton.Item == null))
        {
            return;
        }

        ShopItem item = selectedButton.Item;

        int count = item.GetCount();

        //Update Buy Button
        if (ItemManager.Instance.GetItemPlaced(item))
        {
            // With a Quantity of 3 and a count of 2 the label is the cost; at a count of 3 it is
            // Find. If fewer copies are placed than owned, the next line replaces either label
            // with Free.
            mainButton.SetText(count < item.Quantity ? item.ItemCost.CostString : "Find");
            if (ItemManager.Instance.GetItemPlacedCount(item) < ItemManager.Instance.GetItemOwnedCount(item))
            {
                mainButton.SetText("Free");
            }

            // Full means the count has reached Quantity and every owned copy is placed; with 3
            // owned and 2 placed the item is not full.
            var itemFull = count >= item.Quantity &&
                           ItemManager.Instance.GetItemPlacedCount(item) ==
                           ItemManager.Instance.GetItemOwnedCount(item);
            if (item.Location == null)
            {
                // The availability icon is only driven here for items with no location.
                availabilityImage.gameObject.SetActive(itemFull);
            }

            selectedButton.IsAvailable = !itemFull;
        }
    }

    #region Helpers & Setup
    /// <summary>
    /// Restores the item highlight and image after returning from the map, but only when the label
    /// shows Explore with explore set, or shows Find.
    /// </summary>
    public void BackToShopFromExplore()
    {
        if ((mainButton.GetText() == "Explore" && explore) || mainButton.GetText() == "Find")
        {
            HighlightShopItem();
            LoadSelectedImage(selectedShopItem);
            selectedItemImage.gameObject.SetActive(true);
            explore = false;
        }
    }
    /// <summary>
    /// Destroy takes effect at the end of the frame, but the list is emptied at once so it no
    /// longer points at those buttons.
    /// </summary>
    private void ClearTabs()
    {
        foreach (Transform tabButton in tabButtonParent)
        {
            Destroy(tabButton.gameObject);
        }
        if (tabButtons != null)
        {
            tabButtons.Clear();
        }
        else
        {
            tabButtons = new List<StoreTabButton>();
        }
    }

    /// <summary>
    /// Rebuilds the tabs for a category, then opens the tab of selectedShopItem if set, and after
    /// that opens previousTabCategory or the default tab. Only Clothes and Furniture build tabs.
    /// </summary>
    private void FillTabs(ItemManager.ItemCategories category)
    {
        ClearTabs();
        newTabCount = 0;
        switch (category)
        {
            case ItemManager.ItemCategories.Clothes:
                // Clothes get one tab for every value of the enum.
                foreach (ItemManager.ClothingSubCategories type in Enum.GetValues(typeof(ItemManager.ClothingSubCategories)))
                {
                    StoreTabButton newButton = Instantiate(storeTabButtonPrefab, tabButtonParent);
                    newButton.ConfigureTab(category, type);
                    tabButtons.Add(newButton);
                }
                break;
            case ItemManager.ItemCategories.Furniture:
                foreach (ItemManager.FurnitureSubCategories type in Enum.GetValues(typeof(ItemManager.FurnitureSubCategories)))
                {
                    // Any marks "no tab chosen" and never gets a button of its own.
                    if (type == ItemManager.FurnitureSubCategories.Any)
                        continue;

                    StoreTabButton newButton = Instantiate(storeTabButtonPrefab, tabButtonParent);
                    newButton.ConfigureTab(category, type);
                    // Also adds to newTabCount when this tab holds a new item, which the HUD check
                    // below depends on.
                    ShowNewBadgeOnTabs(newButton);
                    if(type == ItemManager.FurnitureSubCategories.WallItems)
                        newButton.SetComingSoon(true);
                    tabButtons.Add(newButton);
                }

                // With no tab showing new items the HUD shop notification is switched off,
                // otherwise on.
                if (newTabCount == 0)
                {
                    
                    Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ToggleShopNotification(false);
                }
                else
                {
                    Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ToggleShopNotification(true);
                }
                break;
        }

        if (selectedShopItem != null)
        {
            MKLog.Log("Select the tab that matches the selected item.");
            // We're getting the furniture sub-category from the selected item, and then cycling through the list of tabs till we find it. 
            // Then, if we match, we call the TabButtonSelected to set it up properly.
            ShopFurnitureItem castItem = selectedShopItem as ShopFurnitureItem;
            ItemManager.FurnitureSubCategories newSubCategory = castItem.SubCategory;
            // Findable items are listed under the Findable tab whatever their own sub-category is.
            if (ItemManager.Instance.AllFindableItems().Contains(castItem))
            {
                newSubCategory = ItemManager.FurnitureSubCategories.Findable;
            }
            if (castItem != null)
            {
                foreach (StoreTabButton button in tabButtons)
                {
                    if (button.FurnitureSubCategory == newSubCategory)
                    {
                        TabButtonSelected(button);
                        break;
                    }
                }
            }
            else
            {
                MKLog.Log("Couldn't cast the selected item to a furniture item!");
            }
        }

        // When no tab was chosen before, the button at index 1 is opened.
        if (previousTabCategory == ItemManager.FurnitureSubCategories.Any) //If no previous tab selected default to the first
        {
            if (tabButtons.Count > 0)
            {
                TabButtonSelected(tabButtons[1]);
            }
        }
        else //Otherwise switch to previously selected tab
        {
            if (tabButtons.Count > 0)
            {
                // The sub-category's numeric value is used directly as the index into tabButtons,
                // so it must match the tab's position.
                var tabIndex = (int) previousTabCategory;
                TabButtonSelected(tabButtons[tabIndex]);
            }
        }
    }

    /// <summary>
    /// Same pattern as ClearTabs: destroys the buttons and leaves an empty, non-null list.
    /// </summary>
    private void ClearItems()
    {
        foreach (Transform itemButton in itemButtonParent)
        {
            Destroy(itemButton.gameObject);
        }

        if (itemButtons != null)
        {
            itemButtons.Clear();
        }
        else
        {
            itemButtons = new List<StoreButton>();
        }
    }

    /// <summary>
    /// Starts the fill as a coroutine because it waits for the end of the frame before building.
    /// </summary>
    public void FillItems(List<ShopItem> items)
    {
        StartCoroutine(FillItemsIE(items));
    }

    /// <summary>
    /// Waits for the end of the frame, then clears and rebuilds the item buttons, sorts them,
    /// selects the first one, and applies the highlight, locks and scroll reset.
    /// </summary>
    private IEnumerator FillItemsIE(List<ShopItem> items)
    {
        yield return new WaitForEndOfFrame();
        ClearItems();

        // Unlocked items come before locked ones, because false sorts before true. If both are
        // locked, or the cost checks give no answer, MinimumLevel breaks the tie.
        items.Sort(delegate(ShopItem x, ShopItem y)
        {
            //CAUTION: THIS SORT IGNORES THE -1 RESULTS OF THE FURNITURE ITEM QUANTITY COMPARE METHOD,
            //ONLY USE WITH FIND ONLY ITEMS THAT HAVE PLUS 1s

            var result = x.ItemLocked.CompareTo(y.ItemLocked);
            if (x.ItemLocked == false && y.ItemLocked == false)
            {
                var costResult = x.ItemCost.CostAmount.CompareTo(y.ItemCost.CostAmount);
                
                // An unlocked item with spare owned copies (placed count below owned count) goes
                // first. When both have spare copies, or neither does, the lower CostAmount goes
                // first, and equal costs fall back to MinimumLevel.
                if (ItemManager.Instance.GetItemPlacedCount(x) < ItemManager.Instance.GetItemOwnedCount(x) && ItemManager.Instance.GetItemPlacedCount(y) < ItemManager.Instance.GetItemOwnedCount(y))
                {
                    costResult = x.ItemCost.CostAmount.CompareTo(y.ItemCost.CostAmount);
                }
                else if (ItemManager.Instance.GetItemPlacedCount(x) < ItemManager.Instance.GetItemOwnedCount(x))
                {
                    costResult = -1;
                }
                else if (ItemManager.Instance.GetItemPlacedCount(y) < ItemManager.Instance.GetItemOwnedCount(y))
                {
                    costResult = 1;
                }

                if (costResult == -1)
                {
                    return costResult;
                }

                if (costResult == 0)
                {
                    return x.MinimumLevel.CompareTo(y.MinimumLevel);
                }

                if (costResult == 1)
                {
                    return costResult;
                }
            }
            if (result == 0)
            {
                //secondly sort by level
                return x.MinimumLevel.CompareTo(y.MinimumLevel);
            }
            return result;
        });
        // On the Findable tab the list is sorted again so owned items come first. List.Sort is not
        // stable, so the order within the owned and unowned groups may change.
        if (selectedTabButton.FurnitureSubCategory == ItemManager.FurnitureSubCategories.Findable)
        {
            items.Sort(delegate(ShopItem x, ShopItem y)
            {
                var ownedX = ItemManager.Instance.GetItemOwned(x);
                var ownedY = ItemManager.Instance.GetItemOwned(y);
                return ownedY.CompareTo(ownedX);
            });
        }
        foreach (ShopItem item in items)
        {
            StoreButton button = Instantiate(storeButtonPrefab, itemButtonParent);
            button.ConfigureButton(item);
            itemButtons.Add(button);

            // The glow marks items that are owned and cost nothing.
            if (ItemManager.Instance.GetItemOwned(item) && item.ItemCost.CostAmount == 0)
            {
                button.GlowImage.gameObject.SetActive(true);
            }
            
            // An item counts as sold out once its count reaches Quantity. The shared
            // availabilityImage is set for each item in turn, and ItemButtonSelected below
            // overwrites it for the selected item.
            var available = item.GetCount() >= item.Quantity;
            button.AvailableImage.gameObject.SetActive(available);
            availabilityImage.gameObject.SetActive(available);
            button.IsAvailable = !available;
        }

        // Selecting the first button also fills the detail area and the main button label.
        if (itemButtons.Count > 0)
        {
            //Select first item
            ItemButtonSelected(itemButtons[0]);
        }
        else
        {
            //Hide everything since we have no items to show.
            selectedItemImage.gameObject.SetActive(false);
            selectedItemTitle.gameObject.SetActive(false);
            mainButton.gameObject.SetActive(false);
        }

        // Runs after the first item was selected, so the requested item ends up selected instead.
        if (selectedShopItem != null)
        {
            HighlightShopItem();
        }

        if (lockItemButtons)
        {
            // The lock is applied one frame end later than the rest of the fill.
            yield return new WaitForEndOfFrame();
            foreach (KittyButton button in itemButtons)
            {
                button.Interactable = false;
            }
        }

        if (lockTabButtons)
        {
            foreach (KittyButton button in tabButtons)
            {
                button.Interactable = false;
            }
        }

        // Forces the canvases to rebuild so the content size is current, then scrolls to the left
        // edge and the top.
        if (scrollRect != null)
        {
            Canvas.ForceUpdateCanvases();
            scrollRect.horizontalNormalizedPosition = 0;
            scrollRect.verticalNormalizedPosition = 1;
        }
    }

    /// <summary>
    /// Waits for the end of the frame, then sets the title and loads the sprite through
    /// SpriteManager. It must be run as a coroutine to do anything.
    /// </summary>
    private IEnumerator LoadSelectedImage(ShopItem item)
    {
        yield return new WaitForEndOfFrame();
        selectedItemTitle.text = item.ItemName;
        selectedItemImage.sprite = SpriteManager.GetResourceSprite(item.SpriteResourcePath);
        selectedItemImage.gameObject.SetActive(true);
    }
    #endregion
    #region ButtonCallbacks
    /// <summary>
    /// Deselects every item button, marks this one, loads its image, and sets the location, XP,
    /// availability, NEW and locked displays and the main button for its item. Ends by invoking
    /// ItemSelectedDelegate.
    /// </summary>
    public void ItemButtonSelected(StoreButton button)
    {
        foreach (StoreButton storeButton in itemButtons)
        {
            storeButton.Deselect(lockItemButtons);
        }

        selectedButton = button;
        button.Select();

        ShopItem item = button.Item;

        UnloadSelectedImage();
        StartCoroutine(LoadSelectedImage(item));

        //Set location data if location exists
        bool hasLocation = item.Location != null;
        bool drawLocation = true;
        // drawLocation is cleared for story findables so the locked group is not drawn over the
        // story text.
        ShopFurnitureItem castShopItem = item as ShopFurnitureItem;
        // Findable furniture shows the location area even if it has no Location set.
        if (castShopItem != null && castShopItem.SubCategory == ItemManager.FurnitureSubCategories.Findable)
        {
            hasLocation = true;
        }
       
        locationImage.gameObject.SetActive(hasLocation);
        locationFound.gameObject.SetActive(hasLocation);
        if (hasLocation)
        {
            // Story findables show centred text naming the story chain instead of a map icon.
            if (castShopItem.StoryQuestFindable)
            {
                // Disable the location text/image, and get the right story to talk about.
                StoryChain chain = Singleton<StoryChainController>.Instance.FindChainForFindable(item as ShopFurnitureItem);
                
                drawLocation = false;
                locationImage.gameObject.SetActive(false);
                locationFound.alignment = TextAlignmentOptions.Center;
                if (chain != null)
                {
                    locationFound.text = string.Format("Found as part of '{0}' Story!", chain.ID);
                }
                else
                {
                    locationFound.text = "Found as part of an upcoming story!";
                }
            }
            else
            {  // Do the default handling for standard locations.
                // Shows the location's map icon and name, left-aligned.
                availableText.gameObject.SetActive(false);

                locationImage.gameObject.SetActive(true);
                locationImage.sprite = SpriteManager.GetResourceSprite(item.Location.MapIconSpriteResourcePath());
                locationFound.text = "Found in " + item.Location.NameText;
                locationFound.alignment = TextAlignmentOptions.MidlineLeft;
            }

        }
        else
        {
            availableText.gameObject.SetActive(false);
        }

        //Configure XP Multiplier
        bool ownsItem = ItemManager.Instance.GetItemOwned(item) || item.Location == null;
        bool hasXp = item.XpMultiplier > 0;
        xpImage.gameObject.SetActive(hasXp);
        xpMultiplier.gameObject.SetActive(hasXp);
        // An XpMultiplier of 25 shows as "+25%"; the text is hidden when the value is 0 or less.
        xpMultiplier.text = hasXp ? string.Format("+{0}%", item.XpMultiplier) : "0%";

        //Configure Location Icon
        bool isOwned = ItemManager.Instance.GetItemOwned(item);
        // The icon shows only when the item is owned and its count equals Quantity.
        availabilityImage.gameObject.SetActive((isOwned && item.GetCount() == item.Quantity));
        if (isOwned)
        {
            // The out-of-stock sprite is used for owned items unlocked by a daily reward while
            // still above the player's level; otherwise a full item gets the sold-out sprite.
            if (item.MinimumLevel > PlayerLevel.Instance.Level.Value && item.dailyRewardUnlocked == true)
            {
                availabilityImage.sprite = outOfStockImage;
            }
            else if (item.GetCount() == item.Quantity)
            {
                availabilityImage.sprite = soldOutImage;
            }
        }

        //Configure 'NEW' tag
        newItem.gameObject.SetActive(item.IsNew);

        // Locked items show their required level, unless this is a story findable.
        if (item.ItemLocked && drawLocation == true)
        {
            lockedGroup.gameObject.SetActive(true);
            lockedText.text = string.Format("Level {0}", item.MinimumLevel);
        }
        else
        {
            lockedGroup.gameObject.SetActive(false);
        }

        //Configure Buy Button
        if (!buyButtonLocked)
        {
            // The button is re-enabled for each selection unless LockBuy is in force.
            mainButton.Interactable = true;
        }

        mainButton.gameObject.SetActive(true);

        selectedItemTitle.gameObject.SetActive(true);

        // The label follows the same order as MainButtonPressed: placed means Find (Update then
        // refines it), owned means Free, unowned with a location means Explore, and anything else
        // shows the cost.
        if (ItemManager.Instance.GetItemPlaced(item))
        {
            mainButton.SetText("Find");
        }
        else if (ItemManager.Instance.GetItemOwned(item))
        {
            //Free button
            mainButton.SetText("Free");
        }
        else if (!ItemManager.Instance.GetItemOwned(item) && hasLocation)
        {
            mainButton.SetText("Explore");
            // Explore only works once the player has a SirHerbertSherbet kitty.
            mainButton.Interactable = PlayerKitties.Instance.SirHerbertSherbet != null;
        }
        else
        {
            mainButton.SetText(item.ItemCost.CostString);
        }
        
        // For a story findable, the main button stays only if the first active
        // AcquireFurnitureQuest targets this item's id, or if the item is owned.
        bool storyQuestFindable = (item as ShopFurnitureItem).StoryQuestFindable;
        if (storyQuestFindable)
        {
            // Query the KittyQueue for the instance of the running story quest with this findable ID.
            // If that instance exists, don't hide the button, otherwise hide it if it's not bought.
            AcquireFurnitureQuestFactory.AcquireFurnitureQuest q = Singleton<KittyQuestManager>.Instance.GetFirstActiveQuestOfType<AcquireFurnitureQuestFactory.AcquireFurnitureQuest>();
            if(q != null && q.FurnitureID == item.ItemId )
            {
                storyQuestFindable = false;
            }
        }
                          
        if (storyQuestFindable && !isOwned)
        {
            mainButton.gameObject.SetActive(false);
        }

        // A locked item with no location cannot be bought, so its button is hidden.
        if( (item.ItemLocked && !hasLocation) == true)
        {
            mainButton.gameObject.SetActive(false);
        }

        if (ItemSelectedDelegate != null)
        {
            ItemSelectedDelegate.Invoke(item);
        }
    }

    private string OutOfStockTimerFormat(TimeSpan duration)
    {
        return Utils.Date.TimeFormat(duration);
    }

    /// <summary>
    /// Clears the NEW flag on every item of the tab's sub-category and lowers newTabCount by one if
    /// any flag was cleared.
    /// </summary>
    private void ClearNewTagOnItems(StoreTabButton tabButton)
    {
        bool didChange = false;
        List<ShopItem> allItems = ItemManager.Instance.AllItemsForSubCategory(tabButton.FurnitureSubCategory);
        foreach (ShopItem item in allItems)
        {
            if (item.IsNew)
            {
                item.IsNew = false;
                didChange = true;
            }
        }

        if (didChange)
        {
            newTabCount--;
        }
    }

    /// <summary>
    /// Shows the tab's NEW badge if any item in its sub-category is new, adding at most one to
    /// newTabCount per tab.
    /// </summary>
    private void ShowNewBadgeOnTabs(StoreTabButton tab)
    {
        bool hasNewItem = false;
        List<ShopItem> allItems = ItemManager.Instance.AllItemsForSubCategory(tab.FurnitureSubCategory);
        foreach (ShopItem item in allItems)
        {
            if (item.IsNew)
            {
                hasNewItem = true;
                newTabCount++;
                break;
            }
        }

        tab.NewBadge.gameObject.SetActive(hasNewItem);
    }

    /// <summary>
    /// Puts a space before each capital letter that does not follow a space: "WallItems" becomes
    /// "Wall Items", and "ABC" becomes "A B C". Null or empty input returns an empty string.
    /// </summary>
    private string AddSpacesToSentence(string text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        System.Text.StringBuilder newText = new System.Text.StringBuilder(text.Length * 2);
        newText.Append(text[0]);
        for (int i = 1; i < text.Length; i++)
        {
            if (char.IsUpper(text[i]) && text[i - 1] != ' ')
            {
                newText.Append(' ');
            }
            newText.Append(text[i]);
        }
        return newText.ToString();
    }

    [Header("Panel Tint")]
    [SerializeField]
    private Image frameBG;

    /// <summary>
    /// Loads the frame material that matches the sub-category through Colours.LoadMaterial.
    /// </summary>
    private void SetPanelColour(ItemManager.FurnitureSubCategories category)
    {
        frameBG.GetComponent<Image>().material = Colours.LoadMaterial(category);
    }

    /// <summary>
    /// Clears the NEW tags of the tab being left, marks the new tab, records it in
    /// previousTabCategory, tints the frame, starts the item fill and sets the title. Then it
    /// reports the tab's index to TabSelectedDelegate.
    /// </summary>
    public void TabButtonSelected(StoreTabButton button)
    {
        //Clear up
        if (selectedTabButton != null)
        {
            // Clearing here means newTabCount drops as soon as the player leaves a tab with new
            // items.
            ClearNewTagOnItems(selectedTabButton);
        }

        //Set up selected button
        foreach (StoreTabButton tabButton in tabButtons)
        {
            tabButton.Deselect();
        }

        selectedTabButton = button;
        button.Select();

        //Select This Category
        previousTabCategory = button.FurnitureSubCategory;

        SetPanelColour(button.FurnitureSubCategory);

        switch (button.Category)
        {
            case ItemManager.ItemCategories.Clothes:
                FillItems(ItemManager.Instance.AllItemsForSubCategory(button.ClothingSubCategory));
                categoryTitle.text = button.ClothingSubCategory.ToString();
                break;
            case ItemManager.ItemCategories.Furniture:
                List<ShopItem> allItems = new List<ShopItem>();
                
                // The Findable tab lists ItemManager's findable items instead of looking them up
                // by sub-category.
                if (button.FurnitureSubCategory != ItemManager.FurnitureSubCategories.Findable)
                {
                    allItems = ItemManager.Instance.AllItemsForSubCategory(button.FurnitureSubCategory);
                }
                else
                {
                    allItems = ItemManager.Instance.AllFindableItems();
                }
                
                FillItems(allItems);
                categoryTitle.text = AddSpacesToSentence(button.FurnitureSubCategory.ToString());
                break;
        }
            
        if (TabSelectedDelegate != null)
        {
            // The delegate gets the tab's position in tabButtons, not its sub-category value.
            int index = tabButtons.IndexOf(button);
            TabSelectedDelegate.Invoke(index);
        }
    }

    /// <summary>
    /// Used after a purchase. In pan camera mode the room selector opens and the shop stays up;
    /// otherwise the item is placed in the current room and the shop is hidden.
    /// </summary>
    private void PlaceItem(ShopItem item)
    {
        if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan)
        {
            var roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
            if (roomSelectorPanel != null)
            {
                roomSelectorPanel.Configure(true, false);
                roomSelectorPanel.ConfigureWithShop(item);
                roomSelectorPanel.SetConfirmDelegate(delegate(RoomManager room)
                {
                    MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, item as ShopFurnitureItem));
                }, delegate()
                {
                });
                // The action is handed to the room selector, so the press guard is released for
                // another press.
                mainButtonPressed = false;
                return;
            }
        }

        // The check is on the exact type, so subclasses of ShopFurnitureItem are not placed here.
        if (item.GetType() == typeof(ShopFurnitureItem))
        {
            // Runs on MasterCamera instead of this panel, so the coroutine is not tied to this
            // panel.
            MasterCamera.Instance.StartCoroutine(PlaceFurnitureItem(HouseController.Instance.CurrentRoom, item as ShopFurnitureItem));
            Singleton<PanelManager>.Instance.HidePanel(typeof(ShopPanel));
        }
    }

    /// <summary>
    /// The ad button shows only after every tutorial group is done and at least 30 minutes have
    /// passed since the last shop ad; a last ad at 10:00 keeps it hidden until 10:30.
    /// </summary>
    public void CheckAdAvailability()
    {
        showAdButtons = StoryMomentManager.Instance.AllTutorialGroupsCompleted() && (DateTime.Now - (DateTime)DataController.Instance.lastWatchAdShopDate).TotalMinutes >= 30;
        watchAdButton.gameObject.SetActive(showAdButtons);
        if (showAdButtons)
        {
            // The button is interactable only when ads are enabled and ready and cat visits are
            // not locked down.
            var adAvailable = MKAdManager.AdsEnabled && MKAdManager.AdAvailable() &&
                              !LockdownManager.Instance.LockCatVisits;
            watchAdButton.Interactable = adAvailable;

            //Check sale availability
            var category = selectedTabButton.FurnitureSubCategory;
            // The Findable tab never shows the ad button.
            var ignoreAvailability = category == ItemManager.FurnitureSubCategories.Findable;
            watchAdButton.gameObject.SetActive(!ignoreAvailability);
            if (!ignoreAvailability)
            {
                ShopItem item = selectedButton.Item;
                if (item != null)
                {
                    // The ad is offered when the item's count equals the owned count and is below
                    // Quantity, for example 1 owned of 3.
                    adAvailable = item.GetCount() == ItemManager.Instance.GetItemOwnedCount(item) &&
                                  item.GetCount() < item.Quantity;

                    watchAdButton.gameObject.SetActive(adAvailable);
                }
            }
        }
    }

    /// <summary>
    /// On a successful ad, the selected item's purchase date is set to DateTime.MinValue and the ad
    /// time is stored, which restarts the 30-minute wait in CheckAdAvailability. A failure is only
    /// logged.
    /// </summary>
    public void OnWatchAdPressed()
    {
        MKAdManager.ShowAd(MKAdManager.GetProvider(), () =>
        {
            ItemManager.Instance.SetItemPurchaseDate(selectedButton.Item, DateTime.MinValue);
            DataController.Instance.lastWatchAdShopDate.Value = DateTime.Now;
        }, (ad_fail_message) => { Debug.LogFormat("Ad failed: {0}", ad_fail_message); });
    }

    private bool mainButtonPressed = false;
    
    /// <summary>
    /// Acts on the selected item using the same cases as the button label: place a spare copy, buy
    /// another, jump to a placed copy, place an owned item, open the map, or buy. The guard stays
    /// set until an async step or OnShow/OnHide releases it.
    /// </summary>
    public void MainButtonPressed()
    {
        //Update Buy Button
        ShopItem item = selectedButton.Item;

        // A second press is ignored while the first is still being handled.
        if (mainButtonPressed == true)
        {
            // Do not fire multiple items off when the person is on the shop and buys an item! Return;
            return;
        }
        
        mainButtonPressed = true;

        if (ItemManager.Instance.GetItemPlaced(item))
        {
            // The item is placed but more copies are allowed, so use a spare owned copy if one
            // exists, otherwise buy one.
            if (item.GetCount() < item.Quantity)
            {
                if (ItemManager.Instance.GetItemPlacedCount(item) < ItemManager.Instance.GetItemOwnedCount(item))
                {
                    //Free button
                    if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan)
                    {
                        var roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
                        if (roomSelectorPanel != null)
                        {
                            roomSelectorPanel.ConfigureWithShop(item);
                            roomSelectorPanel.Configure(true, false);
                            roomSelectorPanel.SetConfirmDelegate(delegate(RoomManager room)
                            {
                                MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, item as ShopFurnitureItem));
                            }, delegate()
                            {
                            });
                            mainButtonPressed = false;
                            return;
                        }
                    }

                    if (item.GetType() == typeof(ShopFurnitureItem))
                    {
                        ItemPlacement.Instance.PlaceFurnitureItem((ShopFurnitureItem) item);
                        Singleton<PanelManager>.Instance.HidePanel(typeof(ShopPanel));
                    }
                }
                else
                {
                    StartCoroutine(PurchaseItemIE(item));
                }
            }
            else//Find it!         
            {
                // Find: looks for a placed copy in each room; the first room that has one becomes
                // current, the camera returns to it and editing of that copy starts.
                var rooms = HouseController.Instance.AllRooms();
                var roomsArray = rooms.ToArray();
                
                foreach (RoomManager room in roomsArray)
                {
                    FurnitureItem foundFurniture = room.GetFurnitureWithId(item.ItemId);
                    if (foundFurniture != null)
                    {
                        Hide();
                        Debug.LogFormat("Furniture {0} found in {1}: {2}", item.ItemName, room.RoomNumber, room.Name);
                        HouseController.Instance.CurrentRoom = room;
                        MasterCamera.Instance.ReturnToRoom();
                        ItemPlacement.Instance.EditTouchStarted(foundFurniture);
                        break;
                    }
                }
            }
        }
        else if (ItemManager.Instance.GetItemOwned(item))
        {
            //Free Item - Start off by going "Pick your room" with the store panel remaining open.
            if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan)
            {
                var roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
                if (roomSelectorPanel != null)
                {
                    roomSelectorPanel.ConfigureWithShop(item);
                    roomSelectorPanel.SetConfirmDelegate(delegate(RoomManager room)
                    {
                        MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, item as ShopFurnitureItem));
                    }, delegate()
                    {
                    });
                    mainButtonPressed = false;
                    return;
                }
            }

            if (item.GetType() == typeof(ShopFurnitureItem))
            {
                ItemPlacement.Instance.PlaceFurnitureItem((ShopFurnitureItem) item);
                Singleton<PanelManager>.Instance.HidePanel(typeof(ShopPanel));
            }
        }
        else if (!ItemManager.Instance.GetItemOwned(item) && item.Location != null)
        {
            // Opens the map at the item's location and keeps explore set so the shop can be
            // restored on return.
            var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            if (mapPanel != null)
            {
                mapPanel.ShowWithLocation(item.Location);
                explore = true;
                UnloadSelectedImage();
                mainButtonPressed = false;
            }
            else
            {
                explore = false;
            }
        }
        else
        {
            // If the player cannot afford the item, the guard is released and the can't-afford
            // handling runs before anything is spent.
            if (!PlayerCurrency.Instance.CanAffordItem(item.ItemCost))
            {
                mainButtonPressed = false;
                Currency.OnCannotAfford(item.ItemCost);
                return;
            }

            StartCoroutine(PurchaseItemIE(item));
        }
    }

    /// <summary>
    /// Spends the cost, reports analytics, plays the sound, and for seating advances the tutorial
    /// quest. After a 0.5 second unscaled wait it grants the item, refreshes the selection, places
    /// it and invokes completionDelegate once.
    /// </summary>
    private IEnumerator PurchaseItemIE(ShopItem item)
    {
        //Check Currency
        if (PlayerCurrency.Instance.RemoveCurrency(item.ItemCost))
        {
            // Analytics payload for the spend; the currency name is always sent as coins.
            Dictionary<string, object> currencySpentInfo = new Dictionary<string, object>()
            {
                {"currency_name", "coins"},
                {"amount_spent", item.ItemCost.CostAmount},
                {"item_purchased_name", item.ItemName},
                {"item_purchased_category", item.ItemCategory.ToString()}
            };
            
            MKAnalytics.ReportKittyEvent("currency_spent", currencySpentInfo);
            
            MKAudioManager.Play("buy furniture", "Sounds");

            if (item.GetType() == typeof(ShopFurnitureItem))
            {
                ShopFurnitureItem test = item as ShopFurnitureItem;
                if (test.SubCategory == ItemManager.FurnitureSubCategories.Seating)
                {
                    FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.BuySeat);
                }
            }

            //Wait a hair
            yield return new WaitForSecondsRealtime(0.5f);

            //Actual purchasing
            ItemManager.Instance.SetItemOwned(item);
            
            // Reselecting after ownership changes refreshes the labels, so Free or Find replaces
            // the price.
            ItemButtonSelected(selectedButton);
            selectedButton.ConfigureButton(item);
            
            PlaceItem(item);

            if (completionDelegate != null)
            {
                completionDelegate.Invoke();
            }

            completionDelegate = null;
        }
        else
        {
            // RemoveCurrency failed, so the guard is released and the can't-afford handling runs.
            mainButtonPressed = false;
            Currency.OnCannotAfford(item.ItemCost);
        }
    }

    /// <summary>
    /// Two 0.1 second unscaled waits, 0.2 seconds in total, come before placing the item, hiding
    /// the shop and releasing the press guard.
    /// </summary>
    private IEnumerator PlaceFurnitureItem(RoomManager room, ShopFurnitureItem item)
    {
        yield return new WaitForSecondsRealtime(0.1f); // Wait an extra tick for house switch animations to finish
        yield return new WaitForSecondsRealtime(0.1f);
        ItemPlacement.Instance.PlaceFurnitureItem(item);
        Singleton<PanelManager>.Instance.HidePanel(typeof(ShopPanel));
        mainButtonPressed = false;
    }

    public void FindFindableFurniture()
    {}

    /// <summary>
    /// Selects the button whose item matches selectedShopItem, if it is in the current list.
    /// </summary>
    private void HighlightShopItem()
    {
        foreach (StoreButton item in itemButtons)
        {
            if (selectedShopItem == item.Item)
            {
                ItemButtonSelected(item);
                break;
            }
        }
    }

    #endregion

    #region Animation

    /// <summary>
    /// Resets the press guard, opens the category of the requested item (or Furniture by default),
    /// then runs the one-shot onShowDelegate.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();
        mainButtonPressed = false;
        tabArrowIndicatorsAnimator = tabArrowIndicators.GetComponent<Animator>();

        //Show selected category
        if (selectedShopItem != null)
        {
            CategorySelected(selectedShopItem.ItemCategory);
        }
        else //Show furniture normally
        {
            CategorySelected(ItemManager.ItemCategories.Furniture);
        }

        if (onShowDelegate != null)
        {
            onShowDelegate.Invoke();
        }

        onShowDelegate = null;
    }

    /// <summary>
    /// Clears the NEW tags of the open tab before newTabCount sets the HUD notification, resets
    /// every tutorial and selection setting, and destroys the built buttons. It ends the edit that
    /// ShowWithCompletion began when asked to finalise.
    /// </summary>
    protected override void OnHide()
    {
        if (selectedTabButton != null)
        {
            ClearNewTagOnItems(selectedTabButton);
        }

        mainButtonPressed = false;
        selectedShopItem = null;
        lockItemButtons = false;
        lockTabButtons = false;
        mainButton.Pulsing = false;
        ItemSelectedDelegate = null;
        TabSelectedDelegate = null;
        
        // The last tab's tags are cleared just above, so closing the shop on a tab that had new
        // items can switch the notification off.
        if(newTabCount == 0)
        {
            Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ToggleShopNotification(false);
        }
        else
        {
            Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ToggleShopNotification(true);
        }
        KillHand();
        UnloadSelectedImage();
        ClearItems();
        ClearTabs();
        
        foreach (KittyButton button in tabButtons)
        {
            button.Interactable = true;
        }

        if (finaliseItems)
        {
            ItemPlacement.Instance.EditTouchComplete();
        }

        base.OnHide();
    }

    /// <summary>
    /// Only acts when a sprite is assigned. The sprite is released through SpriteManager, but it
    /// stays assigned to the image while explore is set.
    /// </summary>
    private void UnloadSelectedImage()
    {
        if (selectedItemImage.sprite != null)
        {
            SpriteManager.ReleaseResourceSprite(selectedItemImage.sprite);
            if (!explore)
            {
                selectedItemImage.sprite = null;
            }
            selectedItemImage.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Close Button Logic

    [SerializeField]
    private KittyButton closeButton;

    [SerializeField]
    private Image availabilityImage;

    [SerializeField]
    private Sprite outOfStockImage;

    [SerializeField]
    private Sprite soldOutImage;

    [SerializeField]
    private TextMeshProUGUI newItem;

    /// <summary>
    /// LockClose also blocks the back button, because OnBackPressed checks the close button's
    /// Interactable state.
    /// </summary>
    public void LockClose()
    {
        closeButton.Interactable = false;
    }

    public void HighlightClose()
    {
        closeButton.Interactable = true;
        closeButton.Pulsing = true;
    }

    public void SetCloseToNormal()
    {
        closeButton.Interactable = true;
        closeButton.Pulsing = false;
    }

    #endregion

    #region ItemDisplayHandling

    [SerializeField]
    private RectTransform lockedGroup;

    [SerializeField]
    private TextMeshProUGUI lockedText;

    [SerializeField]
    private TextMeshProUGUI availableText;

    #endregion

    #region MainButtonCode
    /// <summary>
    /// Disables the main button and stops ItemButtonSelected from re-enabling it until UnlockBuy is
    /// called.
    /// </summary>
    public void LockBuy()
    {
        buyButtonLocked = true;
        mainButton.Interactable = false;
    }

    public void UnlockBuy()
    {
        buyButtonLocked = false;
        mainButton.Interactable = true;
    }

    /// <summary>
    /// Lets PawManager clean up the current hand and forgets it; safe to call when no hand exists.
    /// </summary>
    private void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }
    #endregion

    private bool showAdButtons;

    private bool finaliseItems;

    /// <summary>
    /// Back only hides the panel when the close button is interactable.
    /// </summary>
    public override void OnBackPressed()
    {
        if (closeButton.Interactable)
        {
            Hide();
        }
    }
}
