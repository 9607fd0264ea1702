/*
 * Shows one kitty-adventures reward with its ribbon price and a ribbon marker for rewards the
 * player already has. Configure clears the cached kitty and shop item, then sends the reward to
 * ProcessKittyItem or ProcessShopItem by its runtime type; any other reward type gets a
 * transparent image and no marker. Taps call the base delegate and then the selection delegate
 * with the reward and the ribbon amount, even when the reward is null.
 */
using Common;
using ConfigurableStats;
using PlayerData;
using Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreRibbonItemCell : InventoryShopPanelCell
{
    [SerializeField]
    private TextMeshProUGUI priceText;
    [SerializeField]
    private Image ribbonImage;
    private KittyItem kitty;
    private ShopItem shopItem;
    private int ribbonAmount;

    public KittyAdventuresReward Item { get; set; }

    public delegate void CellItemSelectionDelegate(KittyAdventuresReward item, int price);
    public CellItemSelectionDelegate cellItemSelectionDelegate;

    public override void OnCellSelected()
    {
        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }

        if (cellItemSelectionDelegate != null)
        {
            cellItemSelectionDelegate(Item, ribbonAmount);
        }
    }

    public void Configure(KittyAdventuresReward reward, CellItemSelectionDelegate cellSelected = null, int ribbonAmount = 0)
    {
        Item = reward;
        shopItem = null;
        kitty = null;
        this.ribbonAmount = ribbonAmount;
        // The base cellSelectedDelegate is not reset here, so a value set earlier on this cell
        // still fires in OnCellSelected.
        cellItemSelectionDelegate = cellSelected;

        if (Item == null)
        {
            SetItemImageAsTransparent();
            ShowRibbonItem(false);
            priceText.text = string.Empty;
            return;
        }

        priceText.text = Item.RewardCost.CostString;

        if (reward.RewardItem is KittyItem)
        {
            ProcessKittyItem((KittyItem)reward.RewardItem);
            shopItem = null;
        }
        else if (reward.RewardItem is ShopItem)
        {
            ProcessShopItem((ShopItem)reward.RewardItem);
        }
        else
        {
            SetItemImageAsTransparent();
            ShowRibbonItem(false);
        }
    }

    private void ShowRibbonItem(bool show = true)
    {
        if (ribbonImage != null)
        {
            ribbonImage.gameObject.SetActive(show);
        }
    }

    private void ProcessKittyItem(KittyItem reward)
    {
        kitty = reward;

        SetItemImage(ManagedSprite.GetParameterWrapper(kitty, fallbackSprite: SpriteManager.TransparentSprite));

        if (kitty == null)
        {
            ShowRibbonItem(false);
            return;
        }

        // The marker shows when the player's kitties already include this cat id.
        ShowRibbonItem(PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId));
    }

    private void ProcessShopItem(ShopItem reward)
    {
        shopItem = reward;

        SetItemImage(ManagedSprite.GetParameterWrapper(shopItem, fallbackSprite: SpriteManager.TransparentSprite));

        if (shopItem == null)
        {
            ShowRibbonItem(false);
            return;
        }

        // Only furniture and hats can count as unlocked; any other shop item type leaves the
        // marker hidden.
        bool isUnlocked = false;

        // Furniture counts as unlocked once owned, through ItemManager; hats ask HatManager
        // instead.
        if (shopItem is ShopFurnitureItem)
        {
            isUnlocked = ItemManager.Instance.GetItemOwned(shopItem);
        }
        else if (shopItem is ShopHatItem)
        {
            isUnlocked = HatManager.Instance.IsHatUnlocked(shopItem as ShopHatItem);
        }

        ShowRibbonItem(isUnlocked);
    }
}
