/*
 * Configures a tab's title and its press action, and toggles its highlight, new badge and
 * coming-soon state. The sub-category overloads record which shop section the tab stands for and
 * send presses to the ShopPanel above the tab. The index overload takes any callback. TabPressed
 * runs the stored action only while the tab is interactable.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tab of the legacy ShopPanel (one per furniture or clothing sub-category) or of the currency
/// shop (one per currency page).
/// </summary>
public class StoreTabButton : KittyButton
{
    [SerializeField]
    private Image tabIcon;
    [SerializeField]
    private TextMeshProUGUI tabTitle;
    [SerializeField]
    private Image selectedImage;
    [SerializeField]
    private Image newBadge;
    [SerializeField]
    private GameObject comingSoon;

    private Action onSelected;

    /// <summary>
    /// Only the sub-category overloads set these, and the index overload leaves all three as they
    /// were.
    /// </summary>
    public ItemManager.ItemCategories Category { get; private set; }
    public ItemManager.FurnitureSubCategories FurnitureSubCategory { get; private set; }
    public ItemManager.ClothingSubCategories ClothingSubCategory { get; private set; }
    public Image TabIcon => tabIcon;
    public Image NewBadge => newBadge;

    public void ConfigureTab(ItemManager.ItemCategories category, ItemManager.FurnitureSubCategories subCategory)
    {
        Category = category;
        FurnitureSubCategory = subCategory;
        ConfigureTab(subCategory.ToString(), SelectInShopPanel);
    }

    public void ConfigureTab(ItemManager.ItemCategories category, ItemManager.ClothingSubCategories subCategory)
    {
        Category = category;
        ClothingSubCategory = subCategory;
        ConfigureTab(subCategory.ToString(), SelectInShopPanel);
    }

    public void ConfigureTab(int tabIndex, Action onSelected)
    {
        // The title is the bare index, e.g. tab 2 reads "2".
        ConfigureTab(tabIndex.ToString(), onSelected);
    }

    private void ConfigureTab(string title, Action onSelected)
    {
        this.onSelected = onSelected;

        if (tabTitle != null)
        {
            tabTitle.text = title;
        }

        if (newBadge != null)
        {
            newBadge.gameObject.SetActive(false);
        }

        // This runs last, so every configure re-enables the tab. To mark a tab coming soon, call
        // SetComingSoon(true) after configuring it.
        SetComingSoon(false);
    }

    private void SelectInShopPanel()
    {
        // The panel is looked up at press time, so pressing a tab that sits outside any ShopPanel
        // does nothing.
        ShopPanel shopPanel = GetComponentInParent<ShopPanel>();
        if (shopPanel != null)
        {
            shopPanel.TabButtonSelected(this);
        }
    }

    /// <summary>
    /// A coming-soon tab shows its badge and cannot be opened.
    /// </summary>
    public void SetComingSoon(bool isComingSoon)
    {
        if (comingSoon != null)
        {
            comingSoon.SetActive(isComingSoon);
        }
        Interactable = !isComingSoon;
    }

    public void TabPressed()
    {
        if (Interactable && onSelected != null)
        {
            onSelected();
        }
    }

    /// <summary>
    /// Select and Deselect only toggle the highlight image and never run the press action.
    /// </summary>
    public void Select()
    {
        if (selectedImage != null)
        {
            selectedImage.gameObject.SetActive(true);
        }
    }

    public void Deselect()
    {
        if (selectedImage != null)
        {
            selectedImage.gameObject.SetActive(false);
        }
    }
}
