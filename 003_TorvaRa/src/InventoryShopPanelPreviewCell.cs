using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryShopPanelPreviewCell : MonoBehaviour
{
    #region FIELDS

    [SerializeField]
    protected TextMeshProUGUI previewTitle;
    [SerializeField]
    protected TextMeshProUGUI mainButtonTitle;
    [SerializeField]
    protected TextMeshProUGUI infoText;
    [SerializeField]
    protected KittyTextButton mainButton;
    [SerializeField]
    protected TextMeshProUGUI secondaryButtonTitle;
    [SerializeField]
    protected KittyTextButton secondaryButton;

    [SerializeField]
    protected ManagedImage itemImage;
    #endregion
    #region PROPERTIES

    public KittyTextButton MainButton
    {
        get
        {
            return mainButton;
        }
    }
    public KittyTextButton SecondaryButton
    {
        get
        {
            return secondaryButton;
        }
    }
    #endregion
    #region PUBLIC

    public void ConfigureCell(ManagedSprite.ParameterWrapper managedSpriteWrapper, string previewTitleText, string mainButtonText, string secondaryButtonText, string infoTextTitle = "", bool found = true)
    {
        // The image is cleared first so a pooled or reused preview never shows the previous item
        // while the new sprite loads.
        ClearItemImage();

        if (mainButton != null)
        {
            mainButton.gameObject.SetActive(true);
        }
        
        if (infoText != null)
        {
            infoText.text = infoTextTitle;
            // Empty strings hide the info text and the button titles instead of showing blank
            // labels.
            infoText.gameObject.SetActive(!string.IsNullOrEmpty(infoTextTitle));
        }
        
        SetItemImage(managedSpriteWrapper);
        
        if (previewTitle != null)
        {
            previewTitle.gameObject.SetActive(true);
            previewTitle.text = previewTitleText;
        }
        
        // The button title labels have no null check, unlike the other fields, so they must be
        // assigned.
        mainButtonTitle.text = mainButtonText;
        mainButtonTitle.gameObject.SetActive(!string.IsNullOrEmpty(mainButtonText));
        
        secondaryButtonTitle.text = secondaryButtonText;
        secondaryButtonTitle.gameObject.SetActive(!string.IsNullOrEmpty(secondaryButtonText));
        
        // An item not yet found is drawn as a black silhouette.
        SetItemImageColour(!found);
    }
    #endregion
    #region PROTECTED

    /// <summary>
    /// Clear the item image
    /// </summary>
    protected bool ClearItemImage()
    {
        if (itemImage != null)
        {
            return itemImage.SetSpriteAsTransparent();
        }

        return false;
    }

    /// <summary>
    /// <para> Set the colour of the item image to black for silhouette or white </para>
    /// </summary>
    /// <param name="useSilhouette">True sets colour to black, False sets colour to white</param>
    protected void SetItemImageColour(bool useSilhouette = false)
    {
        if (itemImage != null)
        {
            itemImage.color = useSilhouette ? Color.black : Color.white;
        }
    }

    /// <summary>
    /// Set the picture for the item
    /// </summary>
    /// <param name="spriteParamterWrapper">Wrapper containing sprite path and default sprite</param>
    /// <param name="preserveAspect">Maintain aspect ratio of sprite</param>
    /// <param name="enableImage">Enable the image of the item image</param>
    protected bool SetItemImage(ManagedSprite.ParameterWrapper spriteParamterWrapper, bool preserveAspect = true, bool enableImage = true)
    {
        bool success = false;

        if (itemImage != null)
        {
            success = itemImage.SetSprite(spriteParamterWrapper);
            itemImage.preserveAspect = preserveAspect;

            SetItemImageEnabled(enableImage);
        }

        return success;
    }

    /// <summary>
    /// Enable or disable the image of the item image
    /// </summary>
    /// <param name="enabled">Enable the image of the item image</param>
    protected bool SetItemImageEnabled(bool enabled)
    {
        if (itemImage != null)
        {
            itemImage.gameObject.SetActive(enabled);
            return true;
        }

        return false;
    }
    #endregion
}
