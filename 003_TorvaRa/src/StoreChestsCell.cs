/*
 * Shows one chest type's sprite in the store and forwards selection to the delegate given to
 * Configure.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreChestsCell : InventoryShopPanelCell
{
	private KittyChestsManager.KittyChestType kittyChestType;

	public void Configure(KittyChestsManager.KittyChestType kittyChestType, OnCellSelectedDelegate cellSelected)
	{
		this.kittyChestType = kittyChestType;
		this.cellSelectedDelegate = cellSelected;

		SetItemImage(ManagedSprite.GetParameterWrapper(kittyChestType, false, SpriteManager.TransparentSprite));
	}

	public override void OnCellSelected()
	{
		if (cellSelectedDelegate != null)
			cellSelectedDelegate();
	}
}
