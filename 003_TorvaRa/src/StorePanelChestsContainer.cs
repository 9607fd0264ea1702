/*
 * Fills the store's chest category with one cell per KittyChestType value and restyles the store
 * panel when the category opens. Cells come from the UI pool and are placed in enum order. No
 * sub-category tabs or button titles are used, and the tap callback does nothing.
 */
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "KittyKeeper/StoreCategoryContainers/ChestsContainer", fileName = "New Store Chests Container.asset")]
public class StorePanelChestsContainer : InventoryShopPanelCategoryContainer
{
    public override void CategorySelected()
	{
		StorePanel storePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
		// The treats display and ribbon bar are hidden while this category is shown.
		storePanel.Treats.gameObject.SetActive(false);
        storePanel.RibbonBar.gameObject.SetActive(false);


        string material = "Materials/PanelColours/PanelOrange";
        // Resources.Load takes a path relative to a Resources folder and returns null when no
        // material is found there.
        storePanel.FrameBG.gameObject.GetComponent<Image>().material = Resources.Load<Material>(material);
	}

    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        cells = new List<InventoryShopPanelCell>();

        // Enum.GetValues returns the values sorted by their underlying number, so that order fixes
        // both the cell order and the sibling index.
        KittyChestsManager.KittyChestType[] chestTypes = (KittyChestsManager.KittyChestType[])System.Enum.GetValues(typeof(KittyChestsManager.KittyChestType));
        for (int i = 0; i < chestTypes.Length; i++)
        {
            KittyChestsManager.KittyChestType chestType = chestTypes[i];
            RectTransform cell = UIPoolManager.GetObject(poolID);
            InventoryShopPanelCell cellBase = cell.GetComponent<InventoryShopPanelCell>();

            // A pooled object without a cell component produces no cell and leaves a gap in the
            // sibling indices.
            if (cellBase != null)
            {
                StoreChestsCell chestCell = cellBase as StoreChestsCell;
                chestCell.Configure(chestType, () =>
                {

                });
                cellBase.transform.SetSiblingIndex(i);

                cells.Add(chestCell);
            }
        }

        return cells;
    }

    public override string GetMainButtonTitle()
    {
        return string.Empty;
    }

    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent)
    {
        return null;
    }

  
    public override void MainButtonPressed()
    {
        
    }

    public override void SecondaryButtonPressed()
    {

    }

    public override void SubCategorySelected(int tabIndex)
    {
       
    }

    public override void SubCategoryFillComplete()
    {
        
    }
}
