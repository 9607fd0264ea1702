/*
 * Builds the inventory's treat cells and wires each one to give a treat or open the store. Treats
 * come from TreatsManager's list, and each is paired with the player's own Treat of the same id;
 * entries that have no pooled cell, no cell component or no player treat are skipped. Until free
 * play or the FTU is complete, the second and third treats are locked. CategorySelected switches
 * the inventory panel into treat mode and may show a kitty count for the current room.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorvaRa;

[CreateAssetMenu(menuName = "KittyKeeper/InventoryCategoryContainers/TreatsContainer", fileName = "New Treats Container.asset")]
public class InventoryPanelTreatsContainer : InventoryShopPanelCategoryContainer
{
    private string CountFormat => "{0} / {1}";

	public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
	{
		cells = new List<InventoryShopPanelCell>();

        // The loop index is also the sibling index, so cells keep the order of TreatsManager's
        // list even when some entries are skipped.
        for (int i = 0; i < TreatsManager.Instance.Treats.Count; i++)
        {
            RectTransform cellObject = UIPoolManager.GetObject(poolID);
            if (cellObject == null)
                continue;

            InventoryShopPanelCell cellBase = cellObject.GetComponent<InventoryShopPanelCell>();

            if (cellBase == null)
                continue;

            // Find the player Treat by it's id
            Treat playerTreat = BetterSingleton<PlayerTreats>.Instance.GetTreat(TreatsManager.Instance.Treats[i].TreatId);
            if (playerTreat == null)
                continue;

            // Find the Treat Item by it's id
            TreatItem treatItem = TreatsManager.Instance.Treats[i];
            if (treatItem == null)
                continue;

            // Before free play or FTU completion, only the treats at index 1 and 2 are locked. For
            // example, with four treats, indices 0 and 3 stay tappable.
            if (!StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU())
            {
                if (i == 1 || i == 2)
                {
                    cellBase.Interactable = false;
                }
                else
                {
                    cellBase.Interactable = true;
                }

            }
            else
            {
                cellBase.Interactable = true;
            }

            (cellBase as InventoryTreatsCell).Configure(TreatsManager.Instance.Treats[i], () =>
            {
                if (playerTreat != null)
                {
                    if (playerTreat.amount > 0)
                    {
                        if (TreatsManager.Instance.GivingAllTreats)
						{
							// The flag is cleared before giving to all, so the next tap gives a
							// single treat unless the flag is set again.
							TreatsManager.Instance.GivingAllTreats = false;
							TreatsManager.Instance.GiveTreatsAll(playerTreat, treatItem);
						}
						else
							TreatsManager.Instance.GiveTreat(treatItem);
							
						Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().Hide();
                    }
                    else
                    {
                        // With none of this treat left, the tap opens the store on category index
                        // 2 instead.
                        StorePanel storePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
                        if (storePanel != null)
                            storePanel.ShowWithCategory(2);
                    }
                }
                else
                {
                    StorePanel storePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
                    if (storePanel != null)
                        storePanel.ShowWithCategory(2);
                }
            }, !cellBase.Interactable);
            cellBase.transform.SetSiblingIndex(i);
            cells.Add(cellBase);
        }

		return cells;
	}

	public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform cellParent)
	{
		return null;
	}

	public override void CategorySelected()
	{
        InventoryPanel inventoryPanel = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();
		if (inventoryPanel == null)
			return;

        inventoryPanel.UpdateWatchButton();
        inventoryPanel.WatchAdButton.gameObject.SetActive(true);
		inventoryPanel.ScrollViewPagination.Content.gameObject.SetActive(false);

		RoomManager currentRoom = HouseController.Instance.CurrentRoom;

		// Without a current room the kitty count is left untouched.
		if (currentRoom == null) return;
		// The count shows only when the text exists, the camera is in room mode and giving-all
		// mode is on. The format is present / total, where total adds AdditionalNumberOfCats.Value
		// to TotalNumberOfCats: 3 present, 5 + 1 gives "3 / 6".
		if (inventoryPanel.KittieCountText != null && MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Room && TreatsManager.Instance.GivingAllTreats)
		{
			inventoryPanel.KittieCount.gameObject.SetActive(true);
			inventoryPanel.KittieCountText.text = string.Format(CountFormat, currentRoom.RoomKitties.KittiesInRoom.Count, (currentRoom.RoomKitties.TotalNumberOfCats + currentRoom.AdditionalNumberOfCats.Value));
		}
	}

	/// <summary>
	/// The treats category has no main button action, no secondary button action and no
	/// sub-category handling.
	/// </summary>
	public override void MainButtonPressed()
	{
		
	}

	public override void SecondaryButtonPressed()
	{
		
	}

	public override void SubCategorySelected(int tabIndex)
	{
		
	}

	public override string GetMainButtonTitle()
	{
		return string.Empty;
	}

	public override string GetSecondaryButtonTitle()
	{
		return string.Empty;
	}

	public override void SubCategoryFillComplete()
	{
		
	}
}
