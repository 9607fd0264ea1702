/*
 * Runs a tutorial moment in which the player gives a hat to a kitty. PrepareMoment makes sure at
 * least one hat is owned, forces the target room, subscribes panel, camera and hat-given handlers,
 * and opens the inventory. Those handlers then move a tap hand from the inventory to the target
 * kitty while putting the inventory and the selector panels into tutorial mode. When a hat is
 * given, a last dialogue plays, and TriggerComplete unsubscribes everything, restores the room's
 * cats and completes the moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentHatsFound.asset", menuName = "KittyKeeper/StoryMoments/MomentHatsFound")]
public class StoryMomentHatsFound : StoryMoment
{
	/// <summary>
	/// Room to force: ANY leaves the room open, and empty means the house's default room.
	/// </summary>
	[SerializeField]
    private string roomNumber;
	/// <summary>
	/// Kitty to point at: ANY means no specific kitty, so no world hand is shown, and empty means
	/// Jude.
	/// </summary>
	[SerializeField]
	private string kittyId;

	private KittyController worldTapTarget;

	private const string IDENTIFIER_ANY = "ANY";

	private string targetKittyId;
	private CustomKittyAttributes targetKitty;
	private string targetRoomId;
	private RoomManager targetRoom;

	/// <summary>
	/// Index 0 plays when the inventory opens, and index 1 plays after a hat is given.
	/// </summary>
	public DialogueComponent[] dialogueComponents;

	private TutorialHand tutorialHand;

	/// <summary>
	/// Searches the house rooms only while nothing is cached, so a kitty that is not found is
	/// searched for again on each read. With ANY it stays null.
	/// </summary>
	private KittyController WorldTapTarget
	{
		get
		{
			if (worldTapTarget == null && targetKittyId != IDENTIFIER_ANY)
			{
				GameObject kittyObject = HouseController.Instance.FindCatInRooms(targetKittyId);
				if (kittyObject != null)
				{
					worldTapTarget = kittyObject.GetComponent<KittyController>();
				}
			}
			return worldTapTarget;
		}
    }

	private DialoguePanel DialoguePanel
	{
		get
		{
			return PanelManager.Instance.GetPanel<DialoguePanel>();
		}
	}

	public override bool IsUIMoment()
	{
		return true;
	}

	/// <summary>
	/// Example: ANY sets the ID but no room, so DisableNonTargetCats and RestoreAllCats do nothing.
	/// An empty value takes the default room and copies its number.
	/// </summary>
	private void SetTargetRoom(string roomNumber)
	{
		if (!string.IsNullOrEmpty(roomNumber))
		{
			targetRoomId = roomNumber;
			if (targetRoomId == IDENTIFIER_ANY)
			{
				targetRoom = null;
			}
			else
			{
				targetRoom = HouseController.Instance.GetRoom(targetRoomId);
			}
		}
		else
		{
			targetRoom = HouseController.Instance.DefaultRoom;
			targetRoomId = targetRoom.RoomNumber;
		}
	}

	/// <summary>
	/// Empty falls back to Jude, and ANY leaves targetKitty null.
	/// </summary>
	private void SetTargetKitty(string kittyId)
	{
		if (!string.IsNullOrEmpty(kittyId))
		{
			targetKittyId = kittyId;
			if (targetKittyId == IDENTIFIER_ANY)
			{
				targetKitty = null;
			}
			else
			{
				targetKitty = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == targetKittyId);
			}
		}
		else
		{
			targetKittyId = PlayerKitties.Instance.JudeIdentifier;
			targetKitty = PlayerKitties.Instance.Jude;
		}
	}

	public override void PrepareMoment(bool firstMomentAfterRestart = false)
	{
		if (prepared)
		{
			return;
		}
		base.PrepareMoment();

		//need to get at least 1 hat 
		if (HatManager.Instance.AllOwnedHats().Count == 0)
		{
			// Gives the HAT0001 item when no hats are owned, so the player has one to hand over.
			HatManager.Instance.IncreaseHatOwned(HatManager.Instance.HatItems.FirstOrDefault(x=>x.ItemId == "HAT0001"));
		}

		MasterCamera.Instance.EnterPanCam(true);
		PanelManager.Instance.onPanelShown -= OnPanelShown;
		PanelManager.Instance.onPanelShown += OnPanelShown;
		PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		PanelManager.Instance.onPanelHidden += OnPanelHidden;
		KittyController.onHatGiven -= HatGiven;
		KittyController.onHatGiven += HatGiven;

		//specific cat in specific room
		SetTargetRoom(roomNumber);
		SetTargetKitty(kittyId);
		// Only a named room is forced in room selection; ANY leaves it unset.
		if (targetRoomId != IDENTIFIER_ANY)
		{
			RoomSelectionManager.Instance.ForceSingleRoomID = targetRoomId;
		}
		MasterCamera.onCameraNodeTypeChanged -= OnCameraNodeChange;
		MasterCamera.onCameraNodeTypeChanged += OnCameraNodeChange;

		// Shown after the subscriptions so that OnPanelShown catches this panel and starts
		// dialogue 0.
		PanelManager.Instance.GetPanel<InventoryPanel>().Show();
	}

	private void ShowFTUPawOnUI(RectTransform rectTransform, float delay = 1.5f)
	{
		tutorialHand = PawManager.Instance.PlayTapHandOnUI(rectTransform);
		tutorialHand.LoopDelay = delay;
	}

	/// <summary>
	/// Waits in real seconds, then points a tap hand at the HUD inventory button.
	/// </summary>
	private IEnumerator DelayTutorialHand(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);

		HUDPanel hud = PanelManager.Instance.GetPanel<HUDPanel>();
		ShowFTUPawOnUI(hud.InventoryButton.GetComponent<RectTransform>());
	}

	private void OnPanelShown(Panel panel)
	{
		if (panel is InventoryPanel)
		{
			// Removes any earlier hand, locks the inventory open, and moves the hand to its main
			// button once dialogue 0 ends.
			KillHand();
			InventoryPanel inventoryPanel = panel as InventoryPanel;
			inventoryPanel.LockDown(1, true, 0, -99);
			inventoryPanel.LockClose();
			DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents[0], () => {
				ShowFTUPawOnUI(inventoryPanel.MainButton.GetComponent<RectTransform>());
			});
		}
		if (panel is RoomSelectorPanel)
		{
			RoomSelectorPanel roomSelectorPanel = panel as RoomSelectorPanel;
			roomSelectorPanel.CloseButton.gameObject.SetActive(false);
		}
		if (panel is SelectCatPanel)
		{
			SelectCatPanel selectCatPanel = panel as SelectCatPanel;
			selectCatPanel.ConfigureForFTU();
		}
	}

	private void OnPanelHidden(Panel panel)
	{
		if (panel is RoomSelectorPanel)
		{
			RoomSelectorPanel roomSelectorPanel = panel as RoomSelectorPanel;
			roomSelectorPanel.CloseButton.gameObject.SetActive(true);
			// The coroutine runs on StoryMomentManager, since this asset cannot start one itself.
			// Delay of 1 waits one frame before disabling the other cats.
			StoryMomentManager.Instance.StartCoroutine(Delay(1, DisableNonTargetCats));
		}
		if (panel is SelectCatPanel)
		{
			SelectCatPanel selectCatPanel = panel as SelectCatPanel;
			selectCatPanel.ReturnToNormal();
		}
	}

	/// <summary>
	/// Any camera node other than Kitty replaces the hand with one on the target kitty, and
	/// reaching Kitty removes it.
	/// </summary>
	private void OnCameraNodeChange(CameraNode.CameraNodeTypes camType)
	{
		if (camType != CameraNode.CameraNodeTypes.Kitty)
		{
			KillHand();
			if (WorldTapTarget != null)
			{
				tutorialHand = PawManager.Instance.PlayTapHandInWorld(WorldTapTarget.transform, 0, 1);
				tutorialHand.LoopDelay = 1.5f;
			}
		}
		if (camType == CameraNode.CameraNodeTypes.Kitty)
        {
			KillHand();
        }
	}

	/// <summary>
	/// Leaves only the target kitty draggable and tappable, and hides the other kitties' hat menus.
	/// </summary>
	private void DisableNonTargetCats()
	{
		if (targetRoom != null)
		{
			foreach (KittyController controller in targetRoom.RoomKitties.KittiesInRoom)
			{
				if (controller == WorldTapTarget)
				{
					continue;
				}
				controller.GetComponent<DragKitty>().enabled = false;
				controller.GetComponentInChildren<Collider>().enabled = false;
				controller.GetComponent<KittyController>().HatMenu.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Re-enables drag and colliders on every non-null kitty in the target room.
	/// </summary>
	private void RestoreAllCats()
	{
		if (targetRoom != null)
		{
			foreach (KittyController controller in targetRoom.RoomKitties.KittiesInRoom)
			{
				if(controller == null)
                {
					continue;
                }
				controller.GetComponent<DragKitty>().enabled = true;
				controller.GetComponentInChildren<Collider>().enabled = true;
			}
		}
	}

	/// <summary>
	/// Yields null once per frame before running the action, e.g. a frames value of 1 waits one
	/// frame. A null action ends at once without waiting.
	/// </summary>
	private IEnumerator Delay(int frames, Action action)
	{
		if (action != null)
		{
			while (frames-- > 0)
			{
				yield return null;
			}
			action();
		}
	}

	private void KillHand()
	{
		if (tutorialHand != null)
		{
			PawManager.Instance.CleanupHand(tutorialHand);
			tutorialHand = null;
		}
	}

	/// <summary>
	/// Giving a hat to any kitty, not only the target, ends the moment after dialogue 1.
	/// </summary>
	private void HatGiven(KittyController kitty)
	{
		DialoguePanel.ShowDialogueWithKitty(kitty.Attributes, new DialogueComponent[] { dialogueComponents[1] }, () =>
		{
			TriggerComplete();
		});
	}

	public override void TriggerMoment()
	{
		base.TriggerMoment();
	}

	/// <summary>
	/// Removes every subscription made in PrepareMoment and restores the inventory close button and
	/// the cats before completing.
	/// </summary>
	protected override void TriggerComplete()
	{
		MasterCamera.onCameraNodeTypeChanged -= OnCameraNodeChange;
		KillHand();
		PanelManager.Instance.GetPanel<InventoryPanel>().SetCloseToNormal();
		KittyController.onHatGiven -= HatGiven;
		PanelManager.Instance.onPanelShown -= OnPanelShown;
		PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		RestoreAllCats();
		StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);
		base.TriggerComplete();
	}

	public override void SetReminder()
	{
	}

}
