/*
 * A store category that fills the grid with one pooled cell per treat from the treats manager.
 * When selected, it shows the treats display, hides the ribbon bar, refreshes amounts and tints
 * the frame orange. It has no sub-categories, and its buttons do nothing.
 */
using TorvaRa;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New Treats Container.asset", menuName = "KittyKeeper/StoreCategoryContainers/TreatsContainer")]
public class StorePanelTreatsContainer : InventoryShopPanelCategoryContainer
{
    #region FILL/UI

    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        cells = new List<InventoryShopPanelCell>();

        for (int i = 0; i < TreatsManager.Instance.Treats.Count; i++)
        {
            TreatItem treat = TreatsManager.Instance.Treats[i];
            
            RectTransform rectTransform = UIPoolManager.GetObject(poolID);
            
            // Missing pooled objects or cells are skipped, leaving gaps in the sibling order
            // because i still advances.
            if (rectTransform == null)
            {
                continue;
            }

            InventoryShopPanelCell cell = rectTransform.GetComponent<InventoryShopPanelCell>();

            // Each treat cell is configured with the first pack amount and an empty callback, so
            // selecting a treat cell changes nothing here.
            if (cell == null)
            {
                continue;
            }

            (cell as StoreTreatsCell).Configure(treat, PlayerDataManager.Instance.Treats.PackAmounts[0], delegate
            {
                return;
            });
            
            cell.transform.SetSiblingIndex(i);
            cells.Add(cell);
        }

        return cells;
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform cellParent)
    {
        return null;
    }
    
    //UI elements
    public override void CategorySelected()
    {
        StorePanel storePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();

        // Nothing changes when the store panel cannot be found.
        if (storePanel == null)
        {
            return;
        }
        
        storePanel.Treats.gameObject.SetActive(true);
        storePanel.RibbonBar.gameObject.SetActive(false);
        
        storePanel.UpdateAmounts(null);

        string backgroundName = "Materials/PanelColours/PanelOrange";
        // The material at this Resources path replaces the frame's Image material on each
        // selection.
        Material backgroundMaterial = Resources.Load<Material>(backgroundName);
        storePanel.FrameBG.gameObject.GetComponent<Image>().material = backgroundMaterial;
    }
    #endregion
    #region BUTTONS
    public override void MainButtonPressed()
    {
    }
    
    public override void SecondaryButtonPressed()
    {
        //Do nothing;
    }
    #endregion

    public override void SubCategorySelected(int tabIndex)
    {
        //No sub categories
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
        // Do Nothing
    }
}
