/*
 * Shows one hardware material with its name and owned count from HardwareManager, clearing the
 * text for a null material.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class InventoryHardwareCell : InventoryShopPanelCell, IPointerDownHandler
{
	[SerializeField]
	private TextMeshProUGUI titleText;

	[SerializeField]
	private TextMeshProUGUI countText;

	private const string amount = "{0}";

	public override void OnCellSelected()
	{
		if (cellSelectedDelegate != null)
			cellSelectedDelegate();
	}

	public void Configure(MaterialItem materialItem, OnCellSelectedDelegate cellSelected)
	{
		this.cellSelectedDelegate = cellSelected;
		this.itemImage.preserveAspect = true;
		// The image is set before the null check, so empty cells also get their image replaced
		// with the transparent fallback.
		SetItemImage( ManagedSprite.GetParameterWrapper(materialItem, SpriteManager.TransparentSprite) );

		if (materialItem == null)
		{
			titleText.text = string.Empty;
			countText.text = string.Empty;
			return;
		}

		titleText.text = materialItem.Name;
		// The count is read from HardwareManager when Configure runs and does not update until
		// Configure is called again.
		countText.text = string.Format(amount, HardwareManager.Instance.GetHardwareCount(materialItem));
	}

	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
	}
}
