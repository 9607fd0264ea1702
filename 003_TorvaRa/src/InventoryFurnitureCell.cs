/*
 * Shows one owned furniture item with its sprite and an XP bonus badge; Configure stores the item
 * and sets the badge, and selection is ignored for an empty cell.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventoryFurnitureCell : InventoryShopPanelCell
{
	[SerializeField]
	private Image xpImage;

	[SerializeField]
	private TextMeshProUGUI xpMultiplier;

	private ShopItem item;
	
	public override void OnCellSelected()
	{
		if(item == null)
			return;

		if(cellSelectedDelegate != null)
			cellSelectedDelegate();
	}
	
	public void Configure(ShopItem item, OnCellSelectedDelegate cellSelected)
	{
		this.item = item;
		cellSelectedDelegate = cellSelected;
		
		SetItemImage (ManagedSprite.GetParameterWrapper(item, true, SpriteManager.TransparentSprite));
		itemImage.preserveAspect = true;

		GetMultipliers();
	}
	
	private void GetMultipliers()
	{
		// The badge and its text show only for a positive XpMultiplier, e.g. 5 gives "+5%";
		// otherwise both are hidden and the text falls back to "0%".
		bool enabled = (item != null && item.XpMultiplier > 0.0f);
		if (xpImage != null)
		{
			this.xpImage.gameObject.SetActive(enabled);
		}
		if (xpMultiplier != null)
		{
			this.xpMultiplier.gameObject.SetActive(enabled);
			xpMultiplier.text = (enabled ? string.Format("+{0}%", this.item.XpMultiplier) : "0%");
		}
	}
}
