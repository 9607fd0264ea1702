using UnityEngine;
using UnityEngine.UI;

public class InventoryShopPanelContainerPosition : MonoBehaviour
{
    #region FIELDS

    [SerializeField]
    private RectTransform container;

    private RectTransform rectTransform;

    private float heightOffset;

    #endregion
    #region UNITY

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // Measured once in Awake, so later changes in size are not reflected.
        heightOffset = container.rect.height - rectTransform.rect.height;
    }

    #endregion
    #region PUBLIC
    /// <summary>
    /// Anchor the panel's categories and subcategories to the centre of the main panel (when there are no things dynamically filling the panel's bottom space)
    /// </summary>
	public void AnchorToCenter()
    {
        // Unlike the configurator, this raises by the whole height difference, not half.
        rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, heightOffset);
        rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, heightOffset);
    }

    /// <summary>
    /// Anchor the panel's categories and subcategories to the  bottom of the main panel (when there are things dynamically filling the panel's bottom space)
    /// </summary>
    public void AnchorToBottom()
    {
        rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, 0);
        rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, 0);
    }
    #endregion
}
