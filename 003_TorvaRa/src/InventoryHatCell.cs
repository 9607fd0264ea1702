/*
 * Shows one hat with its name, owned count and XP percent; a null hat clears the text and makes
 * selection a no-op.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventoryHatCell : InventoryShopPanelCell
{
	[SerializeField]
	private TextMeshProUGUI titleText;

	[SerializeField]
	private TextMeshProUGUI countText;

	[SerializeField]
	private Image xpImage;

	[SerializeField]
	private TextMeshProUGUI xpMultiplier;

	private const string amount = "{0}";

	private ShopHatItem hat;

	public override void OnCellSelected()
	{
		if ( hat == null )
			return;
		if (cellSelectedDelegate != null)
			cellSelectedDelegate();
	}

	public void Configure(ShopHatItem hat, OnCellSelectedDelegate cellSelected)
	{
		this.hat = hat;
		cellSelectedDelegate = cellSelected;

		// The image is set before the null check so an empty cell also gets the transparent
		// fallback sprite.
		SetItemImage (ManagedSprite.GetParameterWrapper(hat, true, SpriteManager.TransparentSprite));
		itemImage.preserveAspect = true;

		if (hat == null)
		{
			titleText.text = string.Empty;
			countText.text = string.Empty;
			xpMultiplier.text = string.Empty;
			return;
		}

		titleText.text = hat.ItemName;
		countText.text = string.Format( amount, HatManager.Instance.GetHatOwnedCount(hat) );
		// XpPercent is printed as is with a percent sign, e.g. 10 gives "10%".
		xpMultiplier.text = string.Format("{0}%", hat.XpPercent);
	}
}
