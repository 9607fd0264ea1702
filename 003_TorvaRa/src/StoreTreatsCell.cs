/*
 * Shows one treat for sale as a pack. Configure fills the name, coin cost, pack size, duration and
 * multipliers from the treat's first tier, and the arrow buttons step the pack size and re-run
 * Configure. OnBuy spends coins for the current pack, adds the pack to the player's stored treat
 * count, saves, and refreshes the treats, inventory and store panels. When spending fails it opens
 * the currency panel instead.
 */
using ConfigurableStats;
using PlayerData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreTreatsCell : InventoryShopPanelCell
{
    [SerializeField]
    private TextMeshProUGUI treatName;
    [SerializeField]
    private TextMeshProUGUI treatCost;
    [SerializeField]
    private MultipliersCell multipliers;
    [SerializeField]
    private Image packImage;
    [SerializeField]
    private TextMeshProUGUI packCount;
    [SerializeField]
    private TextMeshProUGUI duration;
    [SerializeField]
    private int allMultiplierSpacing = -80;
    [SerializeField]
    private int twoMultiplierSpacing = -30;
    private TreatItem treat;
    private int packAmount;

    public override void OnCellSelected()
    {
        if (treat == null)
        {
            return;
        }
        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }
    }

    public void Configure(TreatItem treat, int packAmount, OnCellSelectedDelegate cellSelected)
    {
        cellSelectedDelegate = cellSelected;
        this.treat = treat;
        this.packAmount = packAmount;

        SetItemImage(ManagedSprite.GetParameterWrapper(treat, TreatItem.GetPackIndex(packAmount), fallbackSprite: SpriteManager.TransparentSprite));

        itemImage.preserveAspect = true;

        if (treat == null)
        {
            treatName.text = string.Empty;
            treatCost.text = string.Empty;
            packCount.text = string.Empty;
            duration.text = string.Empty;
            // A null treat shows neutral 1x multipliers.
            multipliers.ConfigureMultipliers(1f, 1f, 1f, false, 0);
            return;
        }

        treatName.text = string.Format("{0} ", treat.TreatDisplayName);
        // The n0 format prints the cost with group separators and no decimals, e.g. 12500 as
        // 12,500 in an English culture.
        treatCost.text = string.Format("<sprite name=\"Coin\"> {0}", GetTreatPackCost().ToString("n0"));
        packCount.text = string.Format("{0}", packAmount);
        // Duration and multipliers come from Tiers[0], so a non-null treat needs at least one
        // tier.
        duration.text = $"{treat.Tiers[0].duration} {Translation.Get("Time/hours")}";
        TreatTier tier = treat.Tiers[0];
        multipliers.ConfigureMultipliers(tier.explorationLuckMultiplier, tier.coinMultiplier, tier.xpMultiplier, true, twoMultiplierSpacing);
    }

    private int GetTreatPackCost()
    {
        if (treat == null)
        {
            return 0;
        }

        return PlayerDataManager.Instance.Treats.GetTreatCostWithPack(treat, packAmount);
    }

    public void OnRightArrowClick()
    {
        OnArrowClick(false, true);
    }

    public void OnLeftArrowClick()
    {
        OnArrowClick(true);
    }

    void OnArrowClick(bool left = false, bool right = false)
    {
        // Pack indexes wrap across 0 to 2: left from 0 gives -1 and wraps to 2, right from 2 gives
        // 3 and wraps to 0, so PackAmounts must hold at least three entries.
        if (left)
        {
            int index = TreatItem.GetPackIndex(packAmount) - 1;
            if (index < 0)
            {
                index = 2;
            }
            packAmount = PlayerDataManager.Instance.Treats.PackAmounts[index];
        }
        else if (right)
        {
            int index = TreatItem.GetPackIndex(packAmount) + 1;
            if(index > 2)
            {
                index = 0;
            }
            packAmount = PlayerDataManager.Instance.Treats.PackAmounts[index];
        }
        UpdatePreview();
    }

    private void UpdatePreview()
    {
        if (treat == null)
        {
            return;
        }
        // Rebuilds the whole cell and keeps the existing selection delegate, so the image, cost
        // and count follow the new pack size.
        Configure(treat, packAmount, cellSelectedDelegate);
    }

    public void OnBuy()
    {
        if (treat == null)
        {
            return;
        }

        // The cost is recomputed for the current pack size at the moment of buying.
        if (PlayerCurrency.Instance.SpendCoins(GetTreatPackCost(), PlayerCurrency.SpendTypes.Treats))
        {
            Treat tre = PlayerTreats.Instance.GetTreat(treat.TreatId);

            if (tre != null)
            {
                // The stored amount and the panel refreshes happen only when the player already
                // has a record for this treat id.
                tre.amount += packAmount;
                PlayerTreats.Instance.SaveTreats();

                PanelManager.Instance.GetPanel<ShopTreatsPanel>().UpdateAmounts(tre);
                PanelManager.Instance.GetPanel<InventoryPanel>().Refresh();
                StorePanel panel = PanelManager.Instance.GetPanel<StorePanel>();
                panel.UpdateAmounts();
            }
        }
        else
        {
            PanelManager.Instance.ShowPanel(typeof(ShopCurrencyPanel), false);
        }
    }
}
