/*
 * A store category that lists adventure rewards bought with ribbons. GetCells builds one pooled
 * cell per reward, and each cell's callback stores the chosen reward, refreshes the preview cell,
 * and sets the store's main button to the cost and to whether the ribbon balance covers it.
 * MainButtonPressed then deducts the cost, grants the kitty, furniture or hat through a reward
 * object, reports an analytics event and closes the store and leaderboard panels. CategorySelected
 * swaps the treats display for the ribbon bar and tints the frame.
 */
using TorvaRa;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New Ribbon Container.asset", menuName = "KittyKeeper/StoreCategoryContainers/RibbonsContainer")]
public class StorePanelRibbonsContainer : InventoryShopPanelCategoryContainer
{
    /// <summary>
    /// Fetched on the first GetCells and reused afterwards, since ConfigurePreviewCell writes to
    /// it.
    /// </summary>
    private StorePreviewCell previewCell;
    /// <summary>
    /// Set only by a cell's callback. While it is null, the button title is empty and presses do
    /// nothing.
    /// </summary>
    private KittyAdventuresReward selectedReward;

    #region GET CONFIGURATION
    
    private StorePanel StorePanel
    {
        get
        {
            return Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
        }
    }
    #endregion
    public override void CategorySelected()
    {
        StorePanel.Treats.gameObject.SetActive(false);
        StorePanel.RibbonBar.gameObject.SetActive(true);
        string backgroundName = "Materials/PanelColours/PanelPink";
        // The material is loaded from Resources at this path on every selection and applied to the
        // frame's Image.
        Material backgroundMaterial = Resources.Load<Material>(backgroundName);
        StorePanel.FrameBG.gameObject.GetComponent<Image>().material = backgroundMaterial;
    }
    
    #region FILL/UI
    
    private List<KittyAdventuresReward> GetAdventureRewards()
    {
        List<KittyAdventuresReward> rewards = new List<KittyAdventuresReward>();
        
        // Without an adventures manager instance the store shows no cells.
        if (BetterSingleton<KittyAdventuresManager>.Instance == null)
        {
            return rewards;
        }

        // Kitty rewards come first, then hat rewards, which fixes the cell order.
        foreach (KittyAdventuresReward kittyReward in BetterSingleton<KittyAdventuresManager>.Instance.AdventuresKittyRewards)
        {
            rewards.Add(kittyReward);
        }
        
        foreach (KittyAdventuresReward kittyReward in BetterSingleton<KittyAdventuresManager>.Instance.AdventuresHatRewards)
        {
            rewards.Add(kittyReward);
        }

        return rewards;
    }
    
    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        if (previewCell == null)
        {
            previewCell = Singleton<PanelManager>.Instance.GetPanel<StorePanel>().PanelPreviewCell as StorePreviewCell;    
        }
        
        cells = new List<InventoryShopPanelCell>();

        List<KittyAdventuresReward> rewards = GetAdventureRewards();
        
        for (int i = 0; i < rewards.Count; i++)
        {
            KittyAdventuresReward reward = rewards[i];

            // Null entries are skipped but keep their index, so sibling order follows the reward
            // list with gaps. For [A, null, B], A gets sibling index 0 and B index 2, while cells
            // holds A then B.
            if (reward == null)
            {
                continue;
            }
            
            // Cells come from the pool registered by InitAndGetCells, so that call must come
            // first.
            RectTransform rectTransform = UIPoolManager.GetObject(poolID);
            StoreRibbonItemCell cell = rectTransform.GetComponent<InventoryShopPanelCell>() as StoreRibbonItemCell;
            cells.Add(cell);

            cell.Configure(reward, delegate (KittyAdventuresReward rewardItem, int ribbonAmount)
                {
                    // The callback's ribbon amount argument is not used; affordability is
                    // recomputed from the reward's own cost.
                    selectedReward = rewardItem;
                    
                    ConfigurePreviewCell();
                    
                    StorePanel.MainButton.SetText(GetMainButtonTitle());
                    // This Interactable state is the only affordability gate before
                    // MainButtonPressed spends ribbons.
                    StorePanel.MainButton.Interactable = BetterSingleton<KittyAdventuresManager>.Instance.CanSpendRibbon(selectedReward.RewardCost.CostAmount);
                });
            rectTransform.transform.SetSiblingIndex(i);
        }

        if (cells.Count > 0)
        {
            cells[0].OnCellSelected();
        }
        
        return cells;
    }

    private void ConfigurePreviewCell()
    {
        if (selectedReward == null)
        {
            return;
        }
        
        // The checks are independent, so a reward matching none of the three types leaves the
        // preview as it was.
        if (selectedReward.RewardItem is KittyItem)
        {
            previewCell.ConfigureForKittyItem((selectedReward.RewardItem as KittyItem).Attributes);
        }
        if (selectedReward.RewardItem is ShopFurnitureItem)
        {
            previewCell.ConfigureCellForFurnitureItem(selectedReward.RewardItem as ShopFurnitureItem);
        }
        if (selectedReward.RewardItem is ShopHatItem)
        {
            previewCell.ConfigureCellForHatItem(selectedReward.RewardItem as ShopHatItem);
        }
    }
    
    public override string GetMainButtonTitle()
    {
        if (selectedReward == null)
        {
            return string.Empty;
        }
        
        return selectedReward.RewardCost.CostString;
    }

    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent)
    {
        return null;
    }
    #endregion

    #region BUTTONS
    
    public override void MainButtonPressed()
    {
        if (selectedReward == null)
        {
            return;
        }
        
        // Each Process method deducts its own cost and returns early on null, so a reward of none
        // of these types spends nothing but still closes both panels.
        if (selectedReward.RewardItem is KittyItem)
        {
            ProcessKittyItem(selectedReward.RewardItem as KittyItem, selectedReward.RewardCost.CostAmount);
        }
        
        if (selectedReward.RewardItem is ShopItem)
        {
            if (selectedReward.RewardItem is ShopFurnitureItem)
            {
                ProcessFurnitureItem(selectedReward.RewardItem as ShopFurnitureItem, selectedReward.RewardCost.CostAmount);
            }

            if (selectedReward.RewardItem is ShopHatItem)
            {
                ProcessHatItem(selectedReward.RewardItem as ShopHatItem, selectedReward.RewardCost.CostAmount);
            }
        }

        Singleton<PanelManager>.Instance.HidePanel(typeof(StorePanel));
        Singleton<PanelManager>.Instance.HidePanel(typeof(KittyAdventuresLeaderboardPanel));
    }

    private void ProcessKittyItem(KittyItem kitty, int amount)
    {
        if (kitty == null)
        {
            return;
        }

        // Ribbons are subtracted first, then one cat is granted under the "RibbonStore" source and
        // parented to the panel manager's scalar parent.
        BetterSingleton<KittyAdventuresManager>.Instance.RibbonAmount.Value -= amount;
        
        PlayerReward playerReward = new PlayerReward(PlayerReward.Reward.Cat, 1, "RibbonStore");
        CatReward catReward = new CatReward(playerReward, kitty, Singleton<PanelManager>.Instance.ScalarParent);
        catReward.ApplyReward();
        
        // Each purchase type reports its own event key along with the item's id and name.
        ReportAnalyticsEvent("cat_ribbon_purchased", "Cat", kitty.Attributes.catId, kitty.Attributes.Name);
    }

    private void ProcessFurnitureItem(ShopFurnitureItem furniture, int amount)
    {
        if (furniture == null)
        {
            return;
        }
        
        BetterSingleton<KittyAdventuresManager>.Instance.RibbonAmount.Value -= amount;

        PlayerReward playerReward = new PlayerReward(PlayerReward.Reward.Furniture, 1, "RibbonStore");
        // The parent is assigned before ApplyReward, as in the hat branch.
        FurnitureReward furnitureReward = new FurnitureReward(playerReward, furniture, true);
        furnitureReward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
        furnitureReward.ApplyReward();
        
        ReportAnalyticsEvent("furniture_ribbon_purchased", "Furniture", furniture.ItemId, furniture.ItemName);
    }

    private void ProcessHatItem(ShopHatItem hat, int amount)
    {
        if (hat == null)
        {
            return;
        }

        BetterSingleton<KittyAdventuresManager>.Instance.RibbonAmount.Value -= amount;

        PlayerReward playerReward = new PlayerReward(PlayerReward.Reward.Hat, 1, "RibbonStore");
        HatReward hatReward = new HatReward(playerReward, hat, true);
        hatReward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
        hatReward.ApplyReward();
        
        ReportAnalyticsEvent("hat_ribbon_purchased", "Hat", hat.ItemId, hat.ItemName);
    }

    public override void SecondaryButtonPressed()
    {
        //Do nothing;
    }
    #endregion

    public override void SubCategoryFillComplete()
    {
        // Do Nothing
    }

    public override void SubCategorySelected(int tabIndex)
    {
        // Do Nothing
    }
    
    private void ReportAnalyticsEvent(string key, string type, string identifier, string name)
    {
        // ribbonAmount is read after the deduction, so spending 20 from a balance of 50 reports
        // 30.
        Dictionary<string, object> analyticsData = new Dictionary<string, object> {
            {"type", type},
            {"identifier", identifier},
            {"name", name},
            {"ribbonAmount", BetterSingleton<KittyAdventuresManager>.Instance.RibbonAmount.Value},
        };
        TorvaRa.MKAnalytics.ReportKittyEvent(key, analyticsData);
    }
}
