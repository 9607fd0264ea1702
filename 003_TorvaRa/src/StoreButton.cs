/*
 * Shows one shop item in the legacy ShopPanel and forwards presses to that panel. ConfigureButton
 * fills in the image and picks between a "Place" label and the price. Select and Deselect toggle
 * the selection frame, and Deselect can also lock the button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An item button of the legacy ShopPanel: the item's image, price and its owned and sold-out
/// badges.
/// </summary>
public class StoreButton : KittyButton
{
    [SerializeField]
    private ManagedImage itemImage;
    [SerializeField]
    private TextMeshProUGUI priceText;
    [SerializeField]
    private Image selectedImage;
    [SerializeField]
    private Image glowImage;
    [SerializeField]
    private Image availableImage;

    private ShopItem item;
    private bool available;

    public ShopItem Item => item;
    public Image GlowImage => glowImage;
    public Image AvailableImage => availableImage;

    /// <summary>
    /// False once every copy the player may have is placed.
    /// </summary>
    public bool IsAvailable
    {
        get { return available; }
        set
        {
            available = value;
            if (priceText != null)
            {
                // Availability shows only through the price text, which is hidden while the item
                // is unavailable.
                priceText.gameObject.SetActive(available);
            }
        }
    }

    public void ConfigureButton(ShopItem item)
    {
        this.item = item;

        if (itemImage != null)
        {
            itemImage.SetSprite(ManagedSprite.GetParameterWrapper(item, true, SpriteManager.TransparentSprite));
            itemImage.preserveAspect = true;
        }

        if (priceText != null)
        {
            // For example, with 3 owned and 2 placed there is a spare copy, so the label reads
            // Place. With 2 owned and 2 placed it shows the cost.
            bool spareCopy = ItemManager.Instance.GetItemPlacedCount(item) < ItemManager.Instance.GetItemOwnedCount(item);
            priceText.text = spareCopy ? Translation.Get("Panels/Common/Term/Place") : item.ItemCost.CostString;
        }

        if (glowImage != null)
        {
            // The glow starts off each time the button is configured.
            glowImage.gameObject.SetActive(false);
        }
    }

    public void ButtonPressed()
    {
        // Looked up on each press, so the button does nothing when no ShopPanel is among its
        // parents.
        ShopPanel shopPanel = GetComponentInParent<ShopPanel>();
        if (shopPanel != null)
        {
            shopPanel.ItemButtonSelected(this);
        }
    }

    public void Select()
    {
        if (selectedImage != null)
        {
            selectedImage.gameObject.SetActive(true);
        }
    }

    public void Deselect(bool locked = false)
    {
        if (selectedImage != null)
        {
            selectedImage.gameObject.SetActive(false);
        }
        // Deselect() without an argument also makes the button interactable again.
        Interactable = !locked;
    }
}
