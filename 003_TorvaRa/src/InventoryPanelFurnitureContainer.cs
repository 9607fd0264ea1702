/*
 * Feeds the inventory panel with the furniture in storage. SubCategorySelected picks the tab,
 * GetCells then builds one pooled cell per stored item of that tab, and SubCategoryFillComplete
 * selects the first cell when nothing is selected. Selecting a cell records selectedItem, shows it
 * in the preview and enables the main button. That button places the item in the current room or,
 * from the house view, after a room is chosen. selectedItem and selectedSubCategory live on the
 * asset and are reset on enable and whenever a category or tab is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Asset for the furniture category of the inventory: the furniture in storage, that is the copies
/// owned but not placed, by sub-category, with a place button.
/// </summary>
[CreateAssetMenu(menuName = "KittyKeeper/InventoryCategoryContainers/FurnitureContainer", fileName = "New Furniture Container.asset")]
public class InventoryPanelFurnitureContainer : InventoryShopPanelCategoryContainer
{
    private const string placeTerm = "Panels/Common/Term/Place";
    private const string countTerm = "Panels/MainHudPanel/FurniturePopUpPurchase/InventoryCount/Text";

    private ItemManager.FurnitureSubCategories selectedSubCategory = ItemManager.FurnitureSubCategories.Any;
    private ShopFurnitureItem selectedItem = null;

    private InventoryPanel InventoryPanelRef => Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();

    /// <summary>
    /// The asset's fields would otherwise keep the last tab and item.
    /// </summary>
    private void OnEnable()
    {
        selectedItem = null;
        selectedSubCategory = ItemManager.FurnitureSubCategories.Any;
    }

    /// <summary>
    /// The first tab shows everything in storage; found furniture has its own tab whatever its
    /// sub-category; wall items have no tab.
    /// </summary>
    private List<ItemManager.FurnitureSubCategories> GetFurnitureSubCategories()
    {
        // With the enum as declared, the tabs come out as Any, Seating, Findable, and a tab index
        // indexes this list.
        List<ItemManager.FurnitureSubCategories> subCategories = new List<ItemManager.FurnitureSubCategories>() { ItemManager.FurnitureSubCategories.Any };
        foreach (ItemManager.FurnitureSubCategories subCategory in Enum.GetValues(typeof(ItemManager.FurnitureSubCategories)))
        {
            if (subCategory != ItemManager.FurnitureSubCategories.Any && subCategory != ItemManager.FurnitureSubCategories.WallItems)
            {
                subCategories.Add(subCategory);
            }
        }
        return subCategories;
    }

    public static int StoredCount(ShopItem item)
    {
        // Owned copies include placed ones, so owning 3 with 1 placed leaves 2 in storage.
        return ItemManager.Instance.GetItemOwnedCount(item) - ItemManager.Instance.GetItemPlacedCount(item);
    }

    public List<ShopFurnitureItem> StoredFurniture(ItemManager.FurnitureSubCategories subCategory)
    {
        // The Findable tab takes every findable item whatever its sub-category. The other named
        // tabs leave findable items out, and Any takes every item with a stored copy.
        return ItemManager.Instance.ShopItems
            .OfType<ShopFurnitureItem>()
            .Where(item => StoredCount(item) > 0)
            .Where(item => subCategory == ItemManager.FurnitureSubCategories.Any
                || (subCategory == ItemManager.FurnitureSubCategories.Findable ? item.IsFindable : !item.IsFindable && item.SubCategory == subCategory))
            .ToList();
    }

    public bool HasMoreFurniture()
    {
        return StoredFurniture(ItemManager.FurnitureSubCategories.Any).Count > 0;
    }

    public override void CategorySelected()
    {
        selectedItem = null;
        // Clearing the preview and disabling the button keeps an item from the previous category
        // from being placed.
        InventoryPreviewCell previewCell = InventoryPanelRef.PanelPreviewCell as InventoryPreviewCell;
        if (previewCell != null)
        {
            previewCell.Clear();
        }
        InventoryPanelRef.MainButton.Interactable = false;

        // The cells here are the ones from the last fill, if there was one.
        if (cellPrefab != null && cells != null && cells.Count > 0)
        {
            cells[0].OnCellSelected();
        }
    }

    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        // A fresh list is made on each call; the selection closures below use this list to
        // deselect the other cells.
        cells = new List<InventoryShopPanelCell>();

        List<ShopFurnitureItem> storedItems = StoredFurniture(selectedSubCategory);
        for (int i = 0; i < storedItems.Count; i++)
        {
            ShopFurnitureItem item = storedItems[i];

            RectTransform cellObject = UIPoolManager.GetObject(poolID);
            if (cellObject == null)
            {
                // Pool misses and objects without an InventoryFurnitureCell are skipped, so cells
                // may hold fewer entries than storedItems.
                continue;
            }

            InventoryFurnitureCell cell = cellObject.GetComponent<InventoryFurnitureCell>();
            if (cell == null)
            {
                continue;
            }

            cells.Add(cell);
            // item and cell are declared inside the loop, so each closure keeps its own pair.
            cell.Configure(item, () =>
            {
                foreach (InventoryShopPanelCell otherCell in cells)
                {
                    otherCell.Select(false);
                }

                selectedItem = item;
                cell.Select(true);
                ConfigurePreview(item);
            });
            cell.transform.SetSiblingIndex(i);
        }

        return cells;
    }

    private void ConfigurePreview(ShopFurnitureItem item)
    {
        InventoryShopBasePanel panel = InventoryPanelRef;
        // The info line is the count label, a space, and the stored count at the moment the
        // preview opens.
        string info = string.Format("{0} {1}", Translation.Get(countTerm), StoredCount(item));
        panel.ConfigurePreviewCell(ManagedSprite.GetParameterWrapper(item, true, SpriteManager.TransparentSprite), item.ItemName, GetMainButtonTitle(), GetSecondaryButtonTitle(), info);

        InventoryPreviewCell previewCell = panel.PanelPreviewCell as InventoryPreviewCell;
        if (previewCell != null)
        {
            previewCell.ConfigureMultipliers(item);
        }
        panel.MainButton.Interactable = true;
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform cellParent)
    {
        List<InventoryShopPanelSubCategoryButton> buttons = new List<InventoryShopPanelSubCategoryButton>();
        GameObject subCategoryButtonPrefab = InventoryPanelRef.SubCategoryButtonPrefab;

        foreach (ItemManager.FurnitureSubCategories subCategory in GetFurnitureSubCategories())
        {
            GameObject buttonObject = Instantiate(subCategoryButtonPrefab, cellParent);
            InventoryShopPanelSubCategoryButton button = buttonObject.GetComponent<InventoryShopPanelSubCategoryButton>();

            // The button is added even when it lacks the component, which keeps the list aligned
            // with the tab indices of GetFurnitureSubCategories.
            buttons.Add(button);
            if (button != null)
            {
                // The icon is looked up by the prefix plus the enum name, e.g.
                // InventorySubCategoryIcons/Icon_Seating.
                button.Configure(subCategory.ToString(), "InventorySubCategoryIcons/Icon_", false);
            }
        }

        return buttons;
    }

    /// <summary>
    /// From the house view the player first picks a room; in a room the item goes there.
    /// </summary>
    public override void MainButtonPressed()
    {
        if (selectedItem == null)
        {
            return;
        }

        // The item is copied to a local, so the room callback places what is selected now even if
        // the selection changes later.
        ShopFurnitureItem item = selectedItem;
        RoomManager room = HouseController.Instance.CurrentRoom;

        // The pan camera means the house view, so a room must be picked first.
        if (room == null || MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan)
        {
            RoomSelectorPanel roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
            if (roomSelectorPanel != null)
            {
                roomSelectorPanel.Configure(true, false);
                roomSelectorPanel.ConfigureWithShop(item);
                roomSelectorPanel.SetConfirmDelegate(
                    (RoomManager selectedRoom) =>
                    {
                        // The coroutine runs on MasterCamera because a ScriptableObject cannot
                        // start coroutines; cancelling the selector does nothing.
                        MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(selectedRoom, item));
                    },
                    () => { });
            }
            return;
        }

        MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, item));
    }

    public override void SecondaryButtonPressed()
    {
    }

    public override void SubCategorySelected(int tabIndex)
    {
        selectedItem = null;
        InventoryPanelRef.MainButton.Interactable = false;

        List<ItemManager.FurnitureSubCategories> subCategories = GetFurnitureSubCategories();
        // An index outside the list keeps the previous sub-category.
        if (tabIndex >= 0 && tabIndex < subCategories.Count)
        {
            selectedSubCategory = subCategories[tabIndex];
        }
    }

    public override void SubCategoryFillComplete()
    {
        // Picks the first cell only when the fill left nothing selected.
        if (selectedItem == null && cells != null && cells.Count > 0)
        {
            cells[0].OnCellSelected();
        }
    }

    public override string GetMainButtonTitle()
    {
        return Translation.Get(placeTerm);
    }

    public override string GetSecondaryButtonTitle()
    {
        // This category has no secondary action, so its button title is empty.
        return string.Empty;
    }
}
