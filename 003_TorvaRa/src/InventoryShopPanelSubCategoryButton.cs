/*
 * A sub-category tab that swaps its background sprite on selection, loads its icon from a path
 * built from a name, optionally records a rarity, and forwards presses to the active panel.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Sprite))]
public class InventoryShopPanelSubCategoryButton : KittyButton
{
    #region FIELDS

    [SerializeField]
    protected ManagedImage image;
    [SerializeField]
    protected Image backgroundImage;
    [SerializeField]
    protected Sprite normalSprite;
    [SerializeField]
    protected Sprite selectedSprite;
    #endregion
    #region PROPERTIES

    public KittyController.Rarity Rarity
    {
        get
        {
            return rarity;
        }
        set
        {
            rarity = value;
        }
    }

    #endregion
    #region HELPER
    private KittyController.Rarity rarity;
    #endregion

    #region PUBLIC

    protected override void Awake()
    {
        base.Awake();
    }

    public virtual void Select(bool selected)
    {
        if (selected)
        {
            backgroundImage.sprite = selectedSprite;
        }
        else
        {
            backgroundImage.sprite = normalSprite;
        }
    }

    public void Configure(string spriteName, string containerName = "InventorySubCategoryIcons/Icon_", bool showSpecialCat = false)
    {
        // With the default prefix, the name "X" gives the path "InventorySubCategoryIcons/Icon_X".
        string path = containerName + spriteName;
	    if (showSpecialCat)
	    {
	        // Rarity is set only when requested, using the same name as the icon.
	        rarity = KittyController.GetRarity(spriteName).Value;
	    }
        if (!string.IsNullOrEmpty(path))
        {
            // The transparent sprite is passed in the wrapper as the default sprite.
            image.SetSprite(ManagedSprite.GetParameterWrapper(path, SpriteManager.TransparentSprite));
        }
    }
        
    // Used with prefab to bypass signature of SubCategoryButtonPressed
    public void ButtonPressed()
    {
        // Presses are dropped when the active panel is not an inventory or shop base panel.
        InventoryShopBasePanel panel = Singleton<PanelManager>.Instance.GetActivePanel() as InventoryShopBasePanel;
	    if (panel != null)
	    {
	        panel.SubCategoryButtonPressed(this);
	    }
    }
    #endregion
}
