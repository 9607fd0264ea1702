/*
 * Shows one kitty card in the inventory with its name, owned count and a pulse when at least one
 * copy is owned. Configure stores the card and hands drawing to an inner KittyCardCell, whose
 * click callback routes back into OnCellSelected only for owned cards. OnCellSelected in turn
 * ignores cards that are neither found nor owned, and ConfigureBlank replaces the card with the
 * manager's unknown card and clears the delegate.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventoryCardCell : InventoryShopPanelCell
{
	[SerializeField]
	[Header("Inventory Card Cell")]
	private TextMeshProUGUI titleText;

	[SerializeField]
	private TextMeshProUGUI countText;

	[SerializeField]
	private KittyCardCell kittyCardCell;

	private const string amountFormat = "{0}";

	private KittyCard kittyCard;

	public override void OnCellSelected()
	{
		if (!CanSelectCard())
			return;
		if (cellSelectedDelegate != null)
			cellSelectedDelegate();
	}

	/// <summary>
	/// A card counts as selectable once it has been found or at least one copy is owned.
	/// </summary>
	private bool CanSelectCard()
	{
        return KittyCard.HasBeenFound(kittyCard) || KittyCard.OwnedCount(kittyCard) > 0;
	}

	public void Configure(KittyCard kittyCard, OnCellSelectedDelegate cellSelected)
	{
		this.kittyCard = kittyCard;
		cellSelectedDelegate = cellSelected;
		itemImage.enabled = false;

		if (titleText != null)
		{
			titleText.text = kittyCard.DisplayName;
		}
		if (countText != null)
		{
			countText.text = string.Format(amountFormat, KittyCardManager.Instance.GetOwnedCardCount(kittyCard));
		}
		// Pulsing is driven by the same owned count shown in countText, so a count of 0 shows "0"
		// and no pulse.
		this.Pulsing = KittyCardManager.Instance.GetOwnedCardCount(this.kittyCard) > 0;

		kittyCardCell.Configure(kittyCard, 0, true, (a, b) =>
		{
			// The inner cell's click is forwarded only when the card is owned, and OnCellSelected
			// then applies its own found-or-owned check.
			if (KittyCard.Owned(kittyCard))
				OnCellSelected();
		}, true);
	}

	public void ConfigureBlank()
	{
        kittyCard = KittyCardManager.Instance.UnknownCard;
		cellSelectedDelegate = null;
		itemImage.enabled = false;

		if (titleText != null)
		{
			titleText.text = string.Empty;
		}
		if (countText != null)
		{
			countText.text = string.Empty;
		}
		this.Pulsing = false;

		kittyCardCell.ConfigureBlank();
	}
}
