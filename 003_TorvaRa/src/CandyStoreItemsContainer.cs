/*
 * Builds the candy store's cells from the current special event's rewards and tracks which one is
 * selected. A cell's click callback selects its reward and then updates the preview cell, the main
 * button text and whether the button can be pressed. Pressing the main button spends the candy,
 * grants the reward, reports the purchase and advances the gift box bar. GetCells has to run
 * before any of the main button code, because that code reads the selection GetCells resets.
 */
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;

/// <summary>
/// The candy store's items: the current special event's rewards that have a candy price. Buying
/// one spends the candy, gives the item and moves the gift box bar on.
/// </summary>
[CreateAssetMenu(fileName = "New Candy Store Items Container.asset", menuName = "KittyKeeper/StoreCategoryContainers/CandyStoreItemsContainer")]
public class CandyStoreItemsContainer : InventoryShopPanelCategoryContainer
{
    /// <summary>
    /// Set only by a cell's click callback and cleared on each GetCells. The title, the preview and
    /// the purchase all read it.
    /// </summary>
    private SpecialEventReward selectedReward;

    private CandyStorePanel CandyStorePanel
    {
        get
        {
            return Singleton<PanelManager>.Instance.GetPanel<CandyStorePanel>();
        }
    }

    private List<SpecialEventReward> GetCandyStoreRewards()
    {
        List<SpecialEventReward> rewards = new List<SpecialEventReward>();
        SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;

        // With no running event, the store shows no cells.
        if (specialEvent == null)
        {
            return rewards;
        }

        foreach (SpecialEventReward reward in specialEvent.PlayerRewards)
        {
            // Rewards without an item or with a price of zero or less never reach the store.
            if (reward != null && reward.RewardItem != null && reward.CandyAmount > 0)
            {
                rewards.Add(reward);
            }
        }

        return rewards;
    }

    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        cells = new List<InventoryShopPanelCell>();
        // Cleared so that a selection does not outlive the cells it was made from.
        selectedReward = null;

        List<SpecialEventReward> rewards = GetCandyStoreRewards();

        for (int i = 0; i < rewards.Count; i++)
        {
            SpecialEventReward reward = rewards[i];

            RectTransform rectTransform = UIPoolManager.GetObject(poolID);
            // Pooled objects that are not candy cells are skipped. Sibling indices follow the
            // reward index, so a skip leaves a gap.
            CandyStoreItemCell cell = rectTransform.GetComponent<InventoryShopPanelCell>() as CandyStoreItemCell;
            if (cell == null)
            {
                continue;
            }

            // Each closure captures its own copy of reward, because reward is declared inside the
            // loop.
            cell.Configure(reward, delegate (ScriptableObject item, int price)
            {
                selectedReward = reward;
                ConfigurePreviewCell();
                CandyStorePanel.MainButton.SetText(GetMainButtonTitle());
                CandyStorePanel.MainButton.Interactable = CanBuy(selectedReward);
            });
            rectTransform.transform.SetSiblingIndex(i);
            cells.Add(cell);
        }

        if (cells.Count > 0)
        {
            // Opens the panel with the first cell selected whenever any cells exist.
            cells[0].OnCellSelected();
        }

        return cells;
    }

    public InventoryShopPanelCell GetCellForItem(ShopItem item)
    {
        if (cells == null)
        {
            return null;
        }

        foreach (InventoryShopPanelCell cell in cells)
        {
            // Compares the cell's item by reference.
            if ((cell as CandyStoreItemCell).Item == item)
            {
                return cell;
            }
        }

        return null;
    }

    private bool CanBuy(SpecialEventReward reward)
    {
        // A reward is buyable only if one is selected, it was not collected yet and the candy
        // covers its price. This single check gates both the button and the purchase.
        return reward != null &&
            !SpecialEventManager.SpecialEventRewardWasCollected(reward) &&
            Singleton<CandyManager>.Instance.CanSpendCandy(reward.CandyAmount);
    }

    private void ConfigurePreviewCell()
    {
        StorePreviewCell previewCell = CandyStorePanel.PanelPreviewCell as StorePreviewCell;
        if (previewCell == null || selectedReward == null)
        {
            return;
        }

        if (selectedReward.RewardItem is KittyItem)
        {
            previewCell.ConfigureForKittyItem((selectedReward.RewardItem as KittyItem).Attributes);
        }
        else if (selectedReward.RewardItem is ShopHatItem)
        {
            previewCell.ConfigureCellForHatItem(selectedReward.RewardItem as ShopHatItem);
        }
        else if (selectedReward.RewardItem is ShopFurnitureItem)
        {
            previewCell.ConfigureCellForFurnitureItem(selectedReward.RewardItem as ShopFurnitureItem);
        }
    }

    public override string GetMainButtonTitle()
    {
        if (selectedReward == null)
        {
            return string.Empty;
        }

        // For example, a price of 1500 is formatted with "n0" as "1,500" under the current
        // culture.
        return string.Format(ShopItemCost.CostFormat, ShopItemCost.CostTypes.Candy, selectedReward.CandyAmount.ToString("n0"));
    }

    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }

    /// <summary>
    /// Nothing happens for an item already owned or one the candy does not cover.
    /// </summary>
    public override void MainButtonPressed()
    {
        if (!CanBuy(selectedReward))
        {
            return;
        }

        SpecialEventReward reward = selectedReward;
        // The candy is taken before the reward is granted. For a reward type the switch does not
        // handle, no item reward is built.
        Singleton<CandyManager>.Instance.CandyAmount.Value -= reward.CandyAmount;
        Singleton<CandyManager>.Instance.ItemsBoughtCount++;

        BaseReward itemReward = null;
        switch (reward.GetEventRewardType())
        {
            case PlayerReward.Reward.Cat:
                itemReward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, "CandyStore"), reward.RewardItem as KittyItem, Singleton<PanelManager>.Instance.ScalarParent);
                break;
            case PlayerReward.Reward.Hat:
                itemReward = new HatReward(new PlayerReward(PlayerReward.Reward.Hat, 1, "CandyStore"), reward.RewardItem as ShopHatItem, true) { Parent = Singleton<PanelManager>.Instance.ScalarParent };
                break;
            case PlayerReward.Reward.Furniture:
                itemReward = new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 1, "CandyStore"), reward.RewardItem as ShopItem, true) { Parent = Singleton<PanelManager>.Instance.ScalarParent };
                break;
        }

        if (itemReward != null)
        {
            itemReward.ApplyReward();
        }

        // Reports the candy balance as it stands after the purchase.
        MKAnalytics.ReportKittyEvent("candy_store_purchase", new Dictionary<string, object>
        {
            { "identifier", reward.RewardItem.name },
            { "candyAmount", Singleton<CandyManager>.Instance.CandyAmount.Value }
        });

        // The bar advances by 0.5 only when the event allows it and the bar is present and active.
        if (SpecialEventManager.CanShowGiftBoxProgressBar && CandyStorePanel.GiftBoxProgressBar != null && CandyStorePanel.GiftBoxProgressBar.gameObject.activeInHierarchy)
        {
            CandyStorePanel.GiftBoxProgressBar.StartCoroutine(CandyStorePanel.GiftBoxProgressBar.IncrementProgress(0.5f));
        }

        // Re-checked because the candy balance has just dropped.
        CandyStorePanel.MainButton.Interactable = CanBuy(selectedReward);
    }

    public override void SecondaryButtonPressed()
    {
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent)
    {
        // This category has no sub-category tabs.
        return null;
    }

    public override void SubCategorySelected(int tabIndex)
    {
    }

    public override void SubCategoryFillComplete()
    {
    }

    public override void CategorySelected()
    {
    }
}
