/*
 * Opens the store on a category, or on the category that sells a given item, and fills the treat
 * count labels. ShowWithSelectedItem stores the item and subscribes ShownWithItem to
 * onShowDelegate before it opens the panel. Once the panel shows, ShownWithItem selects the item's
 * cell, clears the stored item and unsubscribes itself, so the selection happens on that one show
 * only. UpdateAmounts reads each count from PlayerTreats.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The store: furniture, hats, treats and the ribbon shop, each an InventoryShopPanelCategoryContainer
/// asset in the order of Categories.
/// </summary>
public class StorePanel : InventoryShopBasePanel
{
    /// <summary>
    /// ShowWithCategory passes a value on as its int position, so Treats opens index 2. The order
    /// here must match the order of the containers.
    /// </summary>
    public enum Categories
    {
        FurnitureNews,
        Hats,
        Treats,
        Ribbons
    }

    [SerializeField, Header("Store")]
    private Transform treats;
    [SerializeField]
    private RibbonBar ribbonBar;
    [SerializeField]
    private Image frameBG;

    [SerializeField, Header("Treat Amounts")]
    private TextMeshProUGUI cookieAmount;
    [SerializeField]
    private TextMeshProUGUI cupcakeAmount;
    [SerializeField]
    private TextMeshProUGUI jellyMiceAmount;

    private ShopItem showWithItemItem;

    public Transform Treats => treats;
    public RibbonBar RibbonBar => ribbonBar;
    public Image FrameBG => frameBG;

    public void ShowWithCategory(Categories category)
    {
        ShowWithCategory((int)category);
    }

    /// <summary>
    /// Opens the category that sells the item and selects its cell once the panel is visible.
    /// </summary>
    public void ShowWithSelectedItem(ShopItem item)
    {
        // Hats look for the hats container and any other item looks for the furniture one.
        // FindIndex gives -1 when no such container exists, and that case opens index 0.
        int index = item is ShopHatItem
            ? containers.FindIndex(container => container is StorePanelHatsContainer)
            : containers.FindIndex(container => container is StorePanelFurnitureContainer);

        showWithItemItem = item;
        onShowDelegate += ShownWithItem;
        ShowWithCategory(index < 0 ? 0 : index);
    }

    private void ShownWithItem()
    {
        InventoryShopPanelCell cell = null;

        // A hat looks only in an open hats container. Any other item, or a hat while the furniture
        // container is open, looks in the furniture container. Any other open container leaves
        // cell null, so nothing is selected.
        if (showWithItemItem is ShopHatItem && CurrentInventoryCategoryContainer is StorePanelHatsContainer)
        {
            cell = ((StorePanelHatsContainer)CurrentInventoryCategoryContainer).GetCellForItem((ShopHatItem)showWithItemItem);
        }
        else if (CurrentInventoryCategoryContainer is StorePanelFurnitureContainer)
        {
            cell = ((StorePanelFurnitureContainer)CurrentInventoryCategoryContainer).GetCellForItem(showWithItemItem);
        }

        if (cell != null)
        {
            cell.Interactable = true;
            cell.OnCellSelected();
        }

        showWithItemItem = null;
        onShowDelegate -= ShownWithItem;
    }

    public void UpdateAmounts(Treat treat = null)
    {
        SetTreatAmount(cookieAmount, "Cookie");
        SetTreatAmount(cupcakeAmount, "Cupcake");
        SetTreatAmount(jellyMiceAmount, "Jelly Mice");
    }

    private void SetTreatAmount(TextMeshProUGUI amountText, string treatName)
    {
        if (amountText == null)
        {
            return;
        }

        Treat playerTreat = BetterSingleton<PlayerTreats>.Instance.GetTreat(treatName);
        // A treat the player lacks shows 0. The format "n0" drops decimals and groups thousands by
        // the current culture, e.g. 1234 shows as 1,234.
        amountText.text = playerTreat == null ? "0" : playerTreat.amount.ToString("n0");
    }
}
