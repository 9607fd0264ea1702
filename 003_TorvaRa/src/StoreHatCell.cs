/*
 * Shows one hat in the store grid. Configure fills the price, XP percent, and a level lock or map
 * badge from a ShopHatItem; a null item leaves a blank, dimmed cell with the lock label active but
 * empty. Taps on a null cell are ignored; otherwise the delegate given to Configure runs.
 */
using Common;
using ConfigurableStats;
using PlayerData;
using Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreHatCell : InventoryShopPanelCell
{
    [SerializeField]
    private TextMeshProUGUI priceText;
    [SerializeField]
    private TextMeshProUGUI xpText;
    [SerializeField]
    private TextMeshProUGUI durationText;
    [SerializeField]
    private Image mapIcon;
    [SerializeField]
    private TextMeshProUGUI lockedText;
    private ShopHatItem item;

    public ShopHatItem Item { get { return item; } }
    public override void OnCellSelected()
    {
        if (item == null)
        {
            return;
        }

        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }
    }

    public void Configure(ShopHatItem item, OnCellSelectedDelegate cellSelected)
    {
        this.item = item;
        cellSelectedDelegate = cellSelected;

        SetItemImage(ManagedSprite.GetParameterWrapper(item, fallbackSprite: SpriteManager.TransparentSprite));

        durationText.text = string.Empty;

        if (item == null)
        {
            priceText.text = string.Empty;
            xpText.text = string.Empty;
            priceText.gameObject.SetActive(false);
            mapIcon.gameObject.SetActive(false);
            ShowLockedText(true);
            SetItemImageColour(true);
            return;
        }


        priceText.text = item.ItemCost.CostString;
        xpText.text = string.Format("{0}%", item.XpPercent);

        bool isLocked = item.ItemLocked; ;
        bool isExplorationReward = item.ExplorationReward;

        // Exploration rewards show the map icon instead of the price or level lock; other hats
        // show the level label when locked and the price when not.
        ShowLockedText(!isExplorationReward && isLocked, $"{Translation.Get("Panels/Common/Term/Level")} {item.MinimumLevel}");
        priceText.gameObject.SetActive(!isExplorationReward && !isLocked);
        mapIcon.gameObject.SetActive(isExplorationReward);

        SetItemImageColour(HideWithSilouette(item));
    }

    private void ShowLockedText(bool locked, string text = "")
    {
        if (lockedText != null)
        {
            lockedText.gameObject.SetActive(locked);
            lockedText.text = text;
        }
    }

    /// <summary>
    /// Returns true, drawing the hat as a silhouette, when the item or HatManager is missing. It is
    /// also true when the hat is still locked, not unlocked in HatManager, and neither a
    /// special-event nor a kitty-adventures item.
    /// </summary>
    public static bool HideWithSilouette(ShopHatItem shopHatItem)
    {
        return shopHatItem == null ||
            HatManager.Instance == null ||
            !(HatManager.Instance.IsHatUnlocked(shopHatItem) ||
            shopHatItem.IsSpecialEventItem ||
            shopHatItem.IsKittyAdventuresItem ||
            !shopHatItem.ItemLocked);
    }
}
