/*
 * Extends the shared preview cell with an XP badge, made of an image and a percentage label, that
 * appears only for items whose XP multiplier is positive. Clear hides the title, main button, info
 * text, item image and badge.
 */
using UnityEngine.UI;
using TMPro;

public class InventoryPreviewCell : InventoryShopPanelPreviewCell
{
    #region FIELDS

    [UnityEngine.SerializeField]
    private Image xpImage;
    [UnityEngine.SerializeField]
    private TextMeshProUGUI xpMultiplier;
    #endregion
    #region PUBLIC

    public void Clear()
    {
        mainButton.gameObject.SetActive(false);
        infoText.gameObject.SetActive(false);
        SetItemImageEnabled(false);
        previewTitle.gameObject.SetActive(false);
        xpImage.gameObject.SetActive(false);
        xpMultiplier.gameObject.SetActive(false);
    }

    public void ConfigureMultipliers(ShopItem item)
    {
        if (item == null)
        {
            return;
        }
        
        // Zero or negative multipliers hide both badge parts, and a missing image or label is
        // skipped on its own.
        bool xp = item.XpMultiplier > 0;

        if (xpImage != null)
        {
            xpImage.gameObject.SetActive(xp);
        }

        if (xpMultiplier != null)
        {
            xpMultiplier.gameObject.SetActive(xp);

            // Hats show their XpPercent and other items show the raw multiplier, so a multiplier
            // of 2 reads "+2%".
            if (item is ShopHatItem)
            {
                xpMultiplier.text = xp ? string.Format("+{0}%", (item as ShopHatItem).XpPercent) : "0%";
            }
            else
            {
                xpMultiplier.text = xp ? string.Format("+{0}%", item.XpMultiplier) : "0%";
            }
        }
    }
    #endregion
}
