/*
 * Runs the store's furniture category: it lists purchasable furniture, keeps one selected item
 * shown in the store's shared preview cell, and buys and places that item. GetCells reads
 * selectedSubCategory, which SubCategorySelected sets from a tab index. Any uses the
 * findable-items list; other sub-categories use their own list, sorted by lock and placement
 * state. Tapping a cell sets selectedItem and updates the preview. MainButtonPressed either sends
 * the player to a map location or starts a purchase coroutine that ends in placing the item in a
 * room.
 */
using System.Collections;
using System.Collections.Generic;
using TorvaRa;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "KittyKeeper/StoreCategoryContainers/FurnitureContainer", fileName = "New Furniture Container.asset")]
public class StorePanelFurnitureContainer : InventoryShopPanelCategoryContainer
{
	/// <summary>
	/// Starts at the enum's zero value; PreferredStartingSubCategory asks for Any instead.
	/// </summary>
	private ItemManager.FurnitureSubCategories selectedSubCategory = 0;
	private const string placeTerm = "Panels/Common/Term/Place";
	private ShopFurnitureItem selectedItem = null;
	/// <summary>
	/// Taken from the StorePanel the first time it is needed and reused afterwards.
	/// </summary>
	private StorePreviewCell previewCell = null;

	/// <summary>
	/// On a ScriptableObject, OnEnable runs when the asset loads, so no selection carries over from
	/// an earlier load.
	/// </summary>
	private void OnEnable()
	{
		selectedItem = null;
	}

	private List<ItemManager.FurnitureSubCategories> GetFurnitureSubCategories()
	{
	    // Holds every sub-category except Findable; SubCategorySelected uses its tab index as an
	    // index into this list.
	    List<ItemManager.FurnitureSubCategories> subCategories = ((ItemManager.FurnitureSubCategories[])Enum.GetValues(typeof(ItemManager.FurnitureSubCategories))).Cast<ItemManager.FurnitureSubCategories>().ToList();
	    subCategories.Remove(ItemManager.FurnitureSubCategories.Findable);

	    return subCategories;
	}

	public override void CategorySelected()
	{
		StorePanel storePanel =	Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
		storePanel.Treats.gameObject.SetActive(false);
        storePanel.RibbonBar.gameObject.SetActive(false);

	    selectedItem = null;
	    if (previewCell == null)
	    {
	        previewCell = Singleton<PanelManager>.Instance.GetPanel<StorePanel>().PanelPreviewCell as StorePreviewCell;
	    }
	    // Clearing the preview and disabling its button leaves nothing purchasable until a cell is
	    // selected.
	    previewCell.Clear();
	    previewCell.MainButton.Interactable = (selectedItem != null);

		// Selecting the first existing cell runs its callback, which sets selectedItem and fills
		// the preview.
		if (selectedItem == null && cellPrefab != null && cells.Count > 0)
		{
		    cells[0].OnCellSelected();
		}

		string material =  "Materials/PanelColours/PanelOrange";
		storePanel.FrameBG.gameObject.GetComponent<Image>().material = Resources.Load<Material>(material);
	}

	public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
	{
	    if (previewCell == null)
	    {
	        previewCell = Singleton<PanelManager>.Instance.GetPanel<StorePanel>().PanelPreviewCell as StorePreviewCell;
	    }
        cells = new List<InventoryShopPanelCell>();

	    List<ShopItem> allItems = new List<ShopItem>();
	    // Any sorts by ownership only; every other sub-category uses the lock, placement, cost and
	    // level ordering.
	    if (selectedSubCategory != ItemManager.FurnitureSubCategories.Any)
	    {
	        allItems = SortShopItems(ItemManager.Instance.AllItemsForSubCategory(selectedSubCategory, false, false));
	    }
	    else
	    {
	        allItems = SortShopItems(ItemManager.Instance.AllFindableItems(false, false, false, false, false), true);
        }

	    // Server time is read once, so every item is checked against the same instant.
	    DateTime serverTime = Utils.Date.GetServerTime();

		for (int i = 0; i < allItems.Count; i++)
		{
			InventoryShopPanelCell cell;
			ShopFurnitureItem item = allItems[i] as ShopFurnitureItem;

		    // Special-event and findable items are dropped from either list.
		    if (item.IsSpecialEventItem)
		        continue;

            if (item.IsFindable)
                continue;

            if (!item.AvailableInStoreAt(serverTime))
            {
                Debug.Log($"ShopItem: {item.name}:{item.ItemName} not available in the store");
                continue;
            }

			RectTransform cellObject = UIPoolManager.GetObject(poolID);
			cell = cellObject.GetComponent<InventoryShopPanelCell>();
			cells.Add(cell);
            
            if (cell != null)
			{
				(cell as StoreFurnitureCell).Configure(item, () =>
				{
					// The tap callback deselects every cell, then selects this one, so only one
					// cell is highlighted at a time.
					foreach (InventoryShopPanelCell otherCell in cells)
					    otherCell.Select(false);
				    
				    selectedItem = item;
				    previewCell.ConfigureCellForFurnitureItem(item);
				    
                    cell.Select(true);
				});
				// The sibling index is the position in the sorted list, so skipped items leave
				// gaps without reordering the others.
				cell.transform.SetSiblingIndex(i);
			}
		}

		return cells;
	}

    /// <summary>
    /// Sorts the list in place and returns the same instance. For findable items, owned items come
    /// first, because bools compare with false before true and the comparison is reversed.
    /// </summary>
    private List<ShopItem> SortShopItems(List<ShopItem> itemsToSort, bool sortingFindable = false)
    {
        // Move all locked items to the bottom of the list then sort by level available at / cost
        if (sortingFindable)
        {
            itemsToSort.Sort((x, y) => ItemManager.Instance.GetItemOwned(y).CompareTo(ItemManager.Instance.GetItemOwned(x)));
        }
        else
        {
            // Both unlocked: an item with fewer placed than owned comes first; otherwise the order
            // is by cost, and equal cost falls back to MinimumLevel. For example, A costs 500 with
            // 2 owned and 1 placed, while B costs 100 with none owned, so A sorts first. Mixed
            // lock states put unlocked items first, and equal lock states compare by MinimumLevel.
            itemsToSort.Sort((x, y) => {
                int isLocked = x.ItemLocked.CompareTo(y.ItemLocked);

                // Both aren't locked
                if (x.ItemLocked == false && y.ItemLocked == false)
                {
                    // Prefer items that are owned but not all placed yet
                    int placingSort = x.ItemCost.CostAmount.CompareTo(y.ItemCost.CostAmount);
                    
                    if (ItemManager.Instance.GetItemPlacedCount(x) < ItemManager.Instance.GetItemOwnedCount(x) &&
                        ItemManager.Instance.GetItemPlacedCount(y) < ItemManager.Instance.GetItemOwnedCount(y))
                    {
                        placingSort = x.ItemCost.CostAmount.CompareTo(y.ItemCost.CostAmount);
                    }
                    else if (ItemManager.Instance.GetItemPlacedCount(x) < ItemManager.Instance.GetItemOwnedCount(x))
                    {
                        placingSort = -1;
                    }
                    else if (ItemManager.Instance.GetItemPlacedCount(y) < ItemManager.Instance.GetItemOwnedCount(y))
                    {
                        placingSort = 1;
                    }
                
                    if (placingSort == -1)
                    {
                        return placingSort;
                    }
                    else if (placingSort == 0)
                    {
                        return x.MinimumLevel.CompareTo(y.MinimumLevel);
                    }
                    else if(placingSort == 1)
                    {
                        return placingSort;
                    }
                }
                
                if (isLocked == 0)
                {
                    return x.MinimumLevel.CompareTo(y.MinimumLevel);
                }
                
                return isLocked;
            });
        }

	    return itemsToSort;
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform cellParent)
	{
		List<InventoryShopPanelSubCategoryButton> buttons = new List<InventoryShopPanelSubCategoryButton>();

		GameObject subCategoryButtonPrefab = Singleton<PanelManager>.Instance.GetPanel<StorePanel>().SubCategoryButtonPrefab;

		foreach (ItemManager.FurnitureSubCategories category in GetFurnitureSubCategories())
		{
		    // Any and WallItems get no tab button.
		    if (category == ItemManager.FurnitureSubCategories.Any ||
		        category == ItemManager.FurnitureSubCategories.WallItems)
		        continue;

		    // A new button is instantiated under the parent on each call, and it is added to the
		    // list even if it lacks the button component.
		    GameObject subCategoryButtonGameObject = Instantiate(subCategoryButtonPrefab, cellParent);
			InventoryShopPanelSubCategoryButton subCategoryButton = subCategoryButtonGameObject.GetComponent<InventoryShopPanelSubCategoryButton>();

			buttons.Add(subCategoryButton);
			if (subCategoryButton != null)
			{
				subCategoryButton.Configure(category.ToString(), "InventorySubCategoryIcons/Icon_", false);
			}
		}

		return buttons;
	}

	public override void MainButtonPressed()
	{
	    // An unowned item that has a location opens the map at that location instead of being
	    // bought. Otherwise affordability is checked first, and the coroutine runs on the
	    // StorePanel because StartCoroutine belongs to MonoBehaviour.
	    if (!ItemManager.Instance.GetItemOwned(selectedItem) && selectedItem.Location != null)
	    {
	        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
	        if (mapPanel != null)
	        {
	            mapPanel.ShowWithLocation(selectedItem.Location);
	        }
	    }else
	    {
            if (!BetterSingleton<PlayerCurrency>.Instance.CanAffordItem(selectedItem.ItemCost))
	        {
                Utils.Currency.OnCannotAfford(selectedItem.ItemCost);
                return;
	        }

	        Singleton<PanelManager>.Instance.GetPanel<StorePanel>().StartCoroutine(PurchaseItemIE(selectedItem));
	    }
    }

    IEnumerator PurchaseItemIE(ShopItem item)
    {
        if (BetterSingleton<PlayerCurrency>.Instance.CanAffordItem(item.ItemCost))
        {
            // The exact-type check means subclasses of ShopFurnitureItem do not trigger the
            // BuySeat quest progress.
            if (item.GetType() == typeof(ShopFurnitureItem))
            {
                ShopFurnitureItem furnitureItem = item as ShopFurnitureItem;
                if (furnitureItem.SubCategory == ItemManager.FurnitureSubCategories.Seating)
                {
                    FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.BuySeat);
                }
            }
            
            // WaitForSecondsRealtime ignores Time.timeScale, so the delay holds even when the game
            // is paused.
            yield return new WaitForSecondsRealtime(0.5f);

			PlaceItem(item);
        }
        else
        {
            Utils.Currency.OnCannotAfford(item.ItemCost);
        }

        yield break;        
    }

    private void PlaceItem(ShopItem item)
    {

        // In pan view the player first picks a room, and the chosen room gets the item through
        // HouseController. Cancelling does nothing, and the store is not hidden on this path.
        if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan)
        {
            RoomSelectorPanel roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
            if (roomSelectorPanel != null)
            {
                roomSelectorPanel.Configure(true, false);
                roomSelectorPanel.ConfigureWithShop(item);

                roomSelectorPanel.SetConfirmDelegate(
                    (RoomManager room) =>
                    {
                        MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, item as ShopFurnitureItem));
                    },
                    () =>
                    {
                     
                    }
                    );
                return;
            }
        }

        // The exact-type check means only plain ShopFurnitureItem instances are placed here.
        if (item.GetType() == typeof (ShopFurnitureItem))
        {
            MasterCamera.Instance.StartCoroutine(PlaceFurnitureItem(HouseController.Instance.CurrentRoom, item as ShopFurnitureItem));
            Singleton<PanelManager>.Instance.HidePanel(typeof (StorePanel));
        }
    }

    IEnumerator PlaceFurnitureItem(RoomManager room, ShopFurnitureItem item)
    {
        // After a 0.2 second real-time wait, ItemPlacement places the item and the store is
        // hidden.
        yield return new WaitForSecondsRealtime(0.2f);

        ItemPlacement.Instance.PlaceFurnitureItem(item, true);
        Singleton<PanelManager>.Instance.HidePanel(typeof(StorePanel));
    }

    public override void SecondaryButtonPressed()
    {
        MKLog.Log("Secondary Button Pressed on Furniture Panel");
    }

    public override void SubCategorySelected(int tabIndex)
    {
	    selectedItem = null;
	    // The selection is cleared, so the preview's main button is disabled until a cell in the
	    // new tab is chosen.
	    Singleton<PanelManager>.Instance.GetPanel<StorePanel>().PanelPreviewCell.MainButton.Interactable = (selectedItem != null);

        // For example, tab 0 maps to the first enum value left after Findable is removed.
        selectedSubCategory = GetFurnitureSubCategories()[tabIndex];
    }

    public override string GetMainButtonTitle()
    {
        return Translation.Get(placeTerm);
    }

    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }

    /// <summary>
    /// Finds the cell by reference equality on the item it was configured with; an empty or null
    /// list yields null.
    /// </summary>
    public InventoryShopPanelCell GetCellForItem(ShopItem item)
    {
        if (cells == null || cells.Count == 0)
            return null;

        foreach (var cell in cells)
        {
            if ((cell as StoreFurnitureCell).Item == item)
                return cell;
        }

        return null;
    }

    public override void SubCategoryFillComplete()
    {
        // After a sub-category is filled, the first cell is auto-selected if nothing is selected
        // yet.
        if (selectedItem == null && cellPrefab != null && cells.Count > 0)
        {
            cells[0].OnCellSelected();
        }
    }

	public override int PreferredStartingSubCategory()
	{
		return (int) ItemManager.FurnitureSubCategories.Any;
	}
}
