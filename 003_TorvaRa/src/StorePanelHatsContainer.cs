/*
 * Runs the store's hat category, listing HatManager's hats and buying the selected one with coins.
 * GetCells filters the hats and wires each cell to mark itself selected, remember its item and
 * show it in the StorePanel's shared preview cell. CategorySelected then either auto-selects the
 * first cell or restores the preview for the remembered hat. MainButtonPressed opens the map for
 * exploration rewards; otherwise it spends coins, raises the owned count, grants the hat and hides
 * the store.
 */
using System;
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "KittyKeeper/StoreCategoryContainers/HatsContainer", fileName = "New Hats Container.asset")]
public class StorePanelHatsContainer : InventoryShopPanelCategoryContainer
{
	private ShopHatItem selectedItem = null;
	private StorePreviewCell previewCell = null;
	
	public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
	{
		if (previewCell == null)
		{
			previewCell = Singleton<PanelManager>.Instance.GetPanel<StorePanel>().PanelPreviewCell as StorePreviewCell;
		}
		cells = new List<InventoryShopPanelCell>();

	    DateTime serverTime = Utils.Date.GetServerTime();

        for (int i = 0; i < HatManager.Instance.HatItems.Count; i++)
		{
			InventoryShopPanelCell cell;
			ShopHatItem item = HatManager.Instance.HatItems[i];

		    // Only special-event hats that belong to the event currently running are skipped;
		    // other event hats stay listed.
		    if (item.IsSpecialEventItem)
		    {
		        SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;

		        if (specialEvent != null && item.SpecialEventId == specialEvent.Identifier)
		        {
		            continue;
		        }
		    }
            // Quest-reward hats appear only after they are unlocked.
            if (item.QuestReward && HatManager.Instance.IsHatUnlocked(item) == false)
		        continue;
		    // Hats not on sale at the server time are skipped and logged.
		    if (!item.AvailableInStoreAt(serverTime))
		    {
		        Debug.Log($"ShopItem: {item.name}:{item.ItemName} not available in the store");
		        continue;
		    }

			RectTransform cellObject = UIPoolManager.GetObject(poolID);
			cell = cellObject.GetComponent<InventoryShopPanelCell>();
	        if (cell != null)
			{
				(cell as StoreHatCell).Configure(item, () =>
				{
				    foreach (InventoryShopPanelCell otherCell in cells)
				        otherCell.Select(false);

				    selectedItem = item;
				    previewCell.ConfigureCellForHatItem(item);

					cell.Select(true);
				});
				// The sibling index follows the HatItems index, and a cell is added only when the
				// pooled object has a cell component.
				cell.transform.SetSiblingIndex(i);
                cells.Add(cell);
            }
		}

		return cells;
	}

	/// <summary>
	/// Finds the cell by reference equality on its configured hat; an empty or null list yields
	/// null.
	/// </summary>
	public InventoryShopPanelCell GetCellForItem(ShopHatItem item)
    {
        if (cells == null || cells.Count == 0)
            return null;

        foreach (var cell in cells)
        {
            if ((cell as StoreHatCell).Item == item)
                return cell;
        }

        return null;
    }

	public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform cellParent)
	{
		return null;
    }

	public override void CategorySelected()
	{
		StorePanel storePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
		storePanel.Treats.gameObject.SetActive(false);
        storePanel.RibbonBar.gameObject.SetActive(false);


        if (previewCell == null)
		{
			previewCell = Singleton<PanelManager>.Instance.GetPanel<StorePanel>().PanelPreviewCell as StorePreviewCell;
		}
		previewCell.Clear();
		previewCell.MainButton.Interactable = (selectedItem != null);

		// With no selection the first cell is selected through its callback; otherwise the preview
		// is rebuilt for the remembered hat.
		if (selectedItem == null && cellPrefab != null && cells.Count > 0)
		{
		    cells[0].OnCellSelected();
		}else
		{
		    previewCell.ConfigureCellForHatItem(selectedItem);
		}

		string material =  "Materials/PanelColours/PanelOrange";
		storePanel.FrameBG.gameObject.GetComponent<Image>().material = Resources.Load<Material>(material);
	}

	public override void MainButtonPressed()
	{
	    // An exploration-reward hat opens the map at its location instead of being bought.
	    if (selectedItem.ExplorationReward)
	    {
	        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
	        if (mapPanel != null)
	        {
	            mapPanel.ShowWithLocation(selectedItem.Location);
	        }
	    }
		else if (!BetterSingleton<PlayerCurrency>.Instance.CanAffordItem(selectedItem.ItemCost))
		{
            Utils.Currency.OnCannotAfford(selectedItem.ItemCost);
            return;
		}else
		{
            PurchaseItem(selectedItem);
		}
    }

    private void PurchaseItem(ShopHatItem item)
    {
        // The item is paid for with soft currency
        if (BetterSingleton<PlayerCurrency>.Instance.SpendCoins(item.ItemCost.CostAmount, PlayerCurrency.SpendTypes.Hats))
        {
            BuyHat(item);
	        HatManager.Instance.GiveHat(item);
		}
        else
        {
            Utils.Currency.OnCannotAfford(item.ItemCost);
            return;
        }

        // The store closes only after a successful purchase.
        Singleton<PanelManager>.Instance.GetPanel<StorePanel>().Hide();
    }

    private void BuyHat(ShopHatItem item)
    {
        HatManager.Instance.IncreaseHatOwned(item);
    }

	public override void SecondaryButtonPressed()
	{
		
	}

	public override void SubCategorySelected(int tabIndex)
	{
	    
    }

    public override string GetMainButtonTitle()
    {
        return string.Empty;
    }

    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }

	public override void SubCategoryFillComplete()
	{
		
	}
}
