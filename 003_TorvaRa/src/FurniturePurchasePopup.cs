/*
 * Shows a shop item's price, its unplaced inventory count and a buy or place button, and confirms
 * placement. Configure stores the item, resubscribes to coin changes and calls
 * CalculateFurnitureCost, which treats owned minus placed as inventory and shows the item as free
 * when any copy is unplaced. OnConfirmPurchase charges coins only when none is unplaced, hands
 * placement to ItemPlacement and runs one of two one-shot delegates. Coin changes re-run
 * SetBuyButtonStatus so the button follows what the player can afford.
 */
using System.Collections.Generic;
using TMPro;
using TorvaRa;
using UnityEngine;

// Popup telling the player the cost of purchasing a piece of furniture, and allowing them to view it in deeper detail 
public class FurniturePurchasePopup : MonoBehaviour
{
    #region FIELDS

    // View
    [SerializeField] private ManagedImage itemImage;

    [Header("Text")]
    [SerializeField] private TextMeshProUGUI itemAmount;
    [SerializeField] private TextMeshProUGUI itemCost;

    [Header("Buttons")]
    [SerializeField] private KittyTextButton buyButton;

    // Data
    const string freeTerm = "Panels/Common/Status/Free";
    /// <summary>
    /// Translation keys passed to Translation.Get; when the cost is zero, freeTerm replaces the
    /// price and placeTerm becomes the button label.
    /// </summary>
    const string placeTerm = "Panels/Common/Term/Place";
    const string buyTerm = "Panels/Common/Term/Buy";
    #endregion

    #region PROPERTIES
    public KittyTextButton BuyButton { get { return buyButton; } }
    [SerializeField]
    private TextMeshProUGUI inventoryText;

    [SerializeField]
    private List<FurnitureItem> furnitureItems;
    public List<FurnitureItem> FurnitureItems
    {
        get
        {
            return furnitureItems;
        }
    }
    public ShopItem ShopItem { get; private set; }
    string ItemAmountFormat { get { return "{0}"; } }
    /// <summary>
    /// Prefixes the coin sprite tag so TextMeshPro draws the coin icon before either the amount or
    /// the free label.
    /// </summary>
    string ItemCostFormat { get { return "<sprite name=\"Coin\">{0}"; } }
    string InventoryFormat { get { return Translation.Get("Panels/MainHudPanel/FurniturePopUpPurchase/InventoryCount/Text"); } }
    public bool PurchaseMode { get; set; }
    #endregion

    #region METHODS
    public void Configure(ShopItem shopItem, bool purchaseMode)
    {
        PurchaseMode = purchaseMode;

        // The sprite is kept only when the same non-null item is configured again and its image
        // isn't transparent, which avoids setting a sprite that is already shown.
        bool canReuseSprite = false;

        if (ShopItem == shopItem && shopItem != null)
        {
            canReuseSprite = ItemImageIsNotTransparent();
        }

        ShopItem = shopItem;

        // Removing before adding keeps a single subscription however many times Configure runs.
        PlayerCurrency.Instance.onCoinChange -= OnCoinChange;
        PlayerCurrency.Instance.onCoinChange += OnCoinChange;

        if (furnitureItems == null)     //Initialize list if it is null
        {
            furnitureItems = new List<FurnitureItem>();
        }
        else   //Clear list each time to avoid adding repeated items to list when returning from Edit mode
        {
            furnitureItems.Clear();
        }

        // A null item leaves the list cleared but skips the image and cost, so the popup keeps
        // whatever text it showed before.
        if (shopItem == null)
        {
            return;
        }

        if (!canReuseSprite)
        {
            itemImage.SetSprite(ManagedSprite.GetParameterWrapper(ShopItem, true));
            itemImage.preserveAspect = true;
        }

        CalculateFurnitureCost();
    }

    private void OnCoinChange(int c)
    {
        this.SetBuyButtonStatus(true);
    }

    private void OnDestroy()
    {
        if (PlayerCurrency.Instance != null)
        {
            PlayerCurrency.Instance.onCoinChange -= OnCoinChange;
        }
    }

    public void ClearFurnitureImage()
    {
        if (itemImage != null)
        {
            itemImage.SetSpriteAsTransparent();
        }
    }

    private bool ItemImageIsNotTransparent()
    {
        if (itemImage == null) return true;

        return !SpriteManager.IsTransparent(ManagedSprite.GetSafeFallback(itemImage.sprite));
    }

    private void DisplayFurnitureCost(int furnitureCost)
    {
        if (buyButton == null) return;

        // A zero cost, as when an unplaced copy exists, shows the free label and makes the button
        // say place rather than buy.
        if (furnitureCost == 0)
        {
            itemCost.text = string.Format(ItemCostFormat, Translation.Get(freeTerm));
            buyButton.SetText(Translation.Get(placeTerm));
        }
        else
        {
            itemCost.text = string.Format(ItemCostFormat, furnitureCost.ToString("n0"));
            buyButton.SetText(Translation.Get(buyTerm));
        }
    }

    private int GetInventoryCount()
    {
        if (ShopItem == null) return 0;
        // Owned minus placed: 3 owned with 2 placed leaves 1. A negative result is shown as 0 in
        // the inventory text and priced at full cost.
        return ItemManager.Instance.GetItemOwnedCount(ShopItem) - ItemManager.Instance.GetItemPlacedCount(ShopItem);
    }

    public void CalculateFurnitureCost() //Calculate coins per item
    {
        if (ShopItem == null) return;

        MKLog.Log("ITEM OWNED COUNT: " + ItemManager.Instance.GetItemOwnedCount(ShopItem), null);
        MKLog.Log("ITEM PLACED COUNT: " + ItemManager.Instance.GetItemPlacedCount(ShopItem), null);

        int inventoryCount = GetInventoryCount();

        if (inventoryText != null)
        {
            inventoryText.text = $"{InventoryFormat} {Mathf.Max(0, inventoryCount)}";
        }

        // Any unplaced copy makes this placement free; a count of 0 or less charges the item's
        // full cost.
        int furnitureCost = inventoryCount > 0 ? 0 : ShopItem.ItemCost.CostAmount;
        DisplayFurnitureCost(furnitureCost);
    }

    private bool NeedToPurchaseItem()
    {
        return GetInventoryCount() == 0;
    }

    public delegate void PlaceItemDelegate();

    public delegate void PlaceSingleItemDelegate();

    /// <summary>
    /// One-shot callbacks set by other code; OnConfirmPurchase runs the first for items limited to
    /// one and the second otherwise, clearing each after use.
    /// </summary>
    public PlaceSingleItemDelegate placeSingleItemDelegate;
    public PlaceItemDelegate placeItemDelegate;

    public void OnConfirmPurchase() //DONE BUTTON; confirm purchase of furniture; place it in the room   
    {
        ShopFurnitureItem shopFurnitureItem = ShopItem as ShopFurnitureItem;
        if (shopFurnitureItem == null) return;

        // Coins are charged only when no unplaced copy is left; the sound plays when SpendCoins
        // reports success.
        if (NeedToPurchaseItem())   //Original Purchase
        {
            MKLog.Log("CONFIRMING PURCHASE. SPENDING COINS" + shopFurnitureItem.ItemCost.CostAmount, "yellow");

            if (PlayerCurrency.Instance.SpendCoins(shopFurnitureItem.ItemCost.CostAmount, PlayerCurrency.SpendTypes.Furniture, ShopItem.ItemNameAsUniqueID, ShopItem.ItemCategory.ToString()))
            {
                MKAudioManager.Play("buy furniture");
            }
        }

        ItemPlacement.Instance.FinaliseItems(false, false, false, false, false);

        // NeedToPurchaseItem is checked again here, after any purchase, so the second argument is
        // true only when the inventory is still zero and more than one of the item is allowed.
        ItemPlacement.Instance.PlaceFurnitureItem(shopFurnitureItem, (NeedToPurchaseItem() && !ItemManager.Instance.OneItemAllowed(shopFurnitureItem)));

        if (ItemManager.Instance.OneItemAllowed(shopFurnitureItem))
        {
            if (placeSingleItemDelegate != null)
            {
                placeSingleItemDelegate();
            }
            placeSingleItemDelegate = null;
            ItemPlacement.Instance.CancelPurchase();
        }
        else
        {
            if (placeItemDelegate != null)
            {
                placeItemDelegate();
                placeItemDelegate = null;
            }
            
            //If there is more than one item that is possible to place with a single instance of purchase,
            //we need to recheck for both price and whether the player has enough money
            //we handle this manually because of this special case
            CalculateFurnitureCost();
            var hudPanel = PanelManager.Instance.GetPanel<HUDPanel>();
            // The cancel and done buttons are switched only while the popup is visible and another
            // copy would have to be bought.
            if (hudPanel != null && hudPanel.FurniturePurchasePopup.gameObject.activeSelf && NeedToPurchaseItem())
            {
                hudPanel.SwitchCancelAndDoneButtons(true);
            }
        }
    }

    public void OnRemove() //REMOVE BUTTON
    {
        ItemPlacement.Instance.RemoveItem(ItemPlacement.Instance.CurrentlySelectedFurniture);

        // Removing the last placement guide finalises and returns to the room; otherwise items are
        // finalised with different flags and the camera stays.
        if (ItemPlacement.Instance.PlacementGuides.Count == 0)
        {
            ItemPlacement.Instance.FinaliseItems(true, false, false, false, true);
            MasterCamera.Instance.ReturnToRoom(false);
        }
        else
        {
            ItemPlacement.Instance.FinaliseItems(false, false, true, true, true);
        }
        CalculateFurnitureCost();
    }

    // Clears the Furniture Popup (also called when pressing the X button)
    public void Clear()
    {
        ShopItem = null;
        furnitureItems.Clear();
    }

    public void SetBuyButtonStatus(bool valid)
    {
        if (buyButton == null) return;

        if (ShopItem == null)
        {
            buyButton.Interactable = false;
            return;
        }

        // Enabled only when valid is true and either an unplaced copy exists or the cost can be
        // afforded.
        if (valid && (!NeedToPurchaseItem() || PlayerCurrency.Instance.CanSpendCoins(ShopItem.ItemCost.CostAmount)))
            buyButton.Interactable = true;
        else
            buyButton.Interactable = false;
    }
    #endregion
}
