/*
 * Lists the player's owned cards as cells in a scroll view, rebuilt on each show and destroyed on
 * hide, with cat data saved on hide. Each cell has two callbacks. Selecting a card passes it to
 * the inventory collection panel and closes this panel. Inspecting a card opens an enlarged card
 * view. Both callbacks set selectedIndex, which ShowCardPanel uses to index filteredCards.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class KittyCardsPanel : Panel
{
	private List<KittyCard> kittyCards;

	private List<KittyCardCell> cells;
	/// <summary>
	/// Selected index of selected card in the list which is inspected
	/// </summary>
	private int selectedIndex;

	[SerializeField]
	private Transform scrollTransform;

	[SerializeField]
	private KittyCardCell kittyCardCellPrefab;

	[SerializeField]
	private Image cardPanelBlackOut;

	[SerializeField]
	private KittyCardCell cardPanel;

	List<KittyCard> filteredCards;

	/// 
	/// Unity
	/// 

	protected override void OnShow()
	{
		base.OnShow();

		FillItems();
	}

	protected override void OnHide()
	{
		ClearItems();
		PlayerKitties.Instance.SaveCats();

		base.OnHide();
	}

	/// 
	/// Behaviour
	/// 

	/// <summary>
	/// Fill cards scroll
	/// </summary>
	private void FillItems()
	{
		// Created on first fill because ClearItems calls cells.Clear.
		if (cells == null)
		{
			cells = new List<KittyCardCell>();
		}

		ClearItems();

		// Incremented for every card, even when instantiation fails, so a cell's index always
		// equals its card's position in filteredCards.
		int cellIndex = 0;

		filteredCards = KittyCardManager.Instance.GetCardList(KittyCardManager.KittyCardSort.None, KittyCard.Owned);

		foreach (KittyCard kittyCard in filteredCards)
		{
			KittyCardCell cell = Instantiate(kittyCardCellPrefab, scrollTransform);

			if (cell != null)
			{
				cell.Configure(kittyCard: kittyCard, index: cellIndex, true,
					(int index, KittyCard card) =>
					{
						selectedIndex = index;

						PanelManager.Instance.GetPanel<InventoryCatCollectionPanel>().SelectedKittyCard = card;
						Hide();
					},
					shownInInventory: true
				);

				cell.SetInspectionDelegate((int index) =>
				{
					selectedIndex = index;
					ShowCardPanel(true);
				});

				cells.Add(cell);
			}

			cellIndex++;
		}

	}

	private void ClearItems()
	{
		foreach (Transform child in scrollTransform)
		{
			if (child != null)
			{
				Destroy(child.gameObject);
			}
		}

		cells.Clear();
	}

	private void ShowCardPanel(bool show = true)
	{
		cardPanelBlackOut.gameObject.SetActive(show);
		cardPanel.gameObject.SetActive(show);
		// The enlarged view reuses the cell type. Its own select callback only closes the overlay,
		// so selecting there does not pick the card.
		cardPanel.Configure(filteredCards[selectedIndex], 0, false,
			(int index, KittyCard card) =>
			{
				ShowCardPanel(false);
			},
			shownInInventory: true
		);
	}
}
