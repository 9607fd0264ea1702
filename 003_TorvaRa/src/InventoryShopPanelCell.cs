using UnityEngine;
using UnityEngine.UI;

public abstract class InventoryShopPanelCell : KittyButton
{
    #region FIELDS

    [SerializeField]
    protected Image backgroundImage;
    [SerializeField]
    protected ManagedImage itemImage;

    [SerializeField]
    private Sprite normalSprite;
    [SerializeField]
    private Sprite selectedSprite;
    #endregion
    #region PUBLIC

    public delegate void OnCellSelectedDelegate();

    protected OnCellSelectedDelegate cellSelectedDelegate;

    public abstract void OnCellSelected();
    #endregion
    #region UNITY
    protected override void Awake()
    {
        base.Awake();
    }
    #endregion
    #region PUBLIC
    /// <summary>
    /// A missing background image turns selection into a no-op instead of an error.
    /// </summary>
    public void Select(bool selected)
    {
        if (selected)
        {
            if (backgroundImage != null)
            {
                backgroundImage.sprite = selectedSprite;
            }
        }
        else
        {
            if (backgroundImage != null)
            {
                backgroundImage.sprite = normalSprite;
            }
        }
    }

    /// <summary>
    /// Returns false when no item image is assigned, so the caller can tell nothing was shown.
    /// </summary>
    public bool SetItemImage(ManagedSprite.ParameterWrapper spriteParameterWrapper)
    {
        if (itemImage != null)
        {
            return itemImage.SetSprite(spriteParameterWrapper);
        }

        return false;
    }
    #endregion

    #region PROTECTED

    /// <summary>
    /// Sets the item image back to transparent
    /// </summary>
    protected virtual void SpriteCleanUp()
    {
        SetItemImageAsTransparent();
    }

    /// <summary>
    /// Sets the current image to transparent, used on enable to reset for pooled objects
    /// </summary>
    /// <returns></returns>
    protected virtual void SetItemImageAsTransparent()
    {
        if (itemImage != null)
        {
            itemImage.SetSpriteAsTransparent();
        }
    }

    /// <summary>
    /// <para> Set the colour of the item image to black for silhouette or white </para>
    /// </summary>
    /// <param name="useSilhouette">True sets colour to black, False sets colour to white</param>
    /// <returns></returns>
    protected virtual void SetItemImageColour(bool useSilhouette = false)
    {
        if (itemImage != null)
        {
            itemImage.color = useSilhouette ? Color.black : Color.white;
        }
    }
    #endregion
}
