/*
 * Puts the player into furniture placement for one shop item, and completes when ItemPlacement
 * reports the furniture placed. PrepareMoment enters the room camera, removes any copy of the item
 * already in the room and starts placement. When the purchase popup reports placement, ItemPlaced
 * moves the hint from the buy button to the Done button and shows a dialogue, then a reminder.
 * TriggerComplete clears the placement flags and reminder and, unlike the other renovation moments
 * here, triggers no following moment.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using TorvaRa;

[CreateAssetMenu(fileName = "StoryMomentRoomRenovationPlaceFurniture.asset", menuName = "KittyKeeper/StoryMoments/MomentRoomRenovationPlaceFurniture")]
public class StoryMomentRoomRenovationPlaceFurniture : StoryMoment
{
  [SerializeField]
  private ShopItem forceSelectedShopItem;
  [SerializeField]
  private DialogueComponent[] placedDialogue;
  [SerializeField]
  private string roomId;

  public override bool IsUIMoment()
  {
    return false;
  }

  public override void PrepareMoment(bool firstMomentAfterRestart = false)
  {
    if (this.prepared)
      return;
    base.PrepareMoment(false);
    if (string.IsNullOrEmpty(this.roomId))
      this.roomId = HouseController.Instance.TerracedGardenFY02Identifier;
    ItemPlacement.Instance.ForceBuyNextShow = true;
    // The buy-button hand appears only after 5 unscaled seconds.
    StoryMomentManager.Instance.StartCoroutine(this.DelayStartHandIE(5f));
    ItemPlacement.Instance.onFurniturePlaced -= new ItemPlacement.FurniturePlacedDelegate(this.OnFurniturePlaced);
    ItemPlacement.Instance.onFurniturePlaced += new ItemPlacement.FurniturePlacedDelegate(this.OnFurniturePlaced);
    // Both popup delegates, for single and multiple placement, lead to ItemPlaced.
    HUDPanelRef.FurniturePurchasePopup.placeSingleItemDelegate = new FurniturePurchasePopup.PlaceSingleItemDelegate(this.ItemPlaced);
    HUDPanelRef.FurniturePurchasePopup.placeItemDelegate = new FurniturePurchasePopup.PlaceItemDelegate(this.ItemPlaced);
    // The setup below is skipped when the camera is already in placement mode.
    if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Placement)
    {
      RoomManager room = HouseController.Instance.GetRoom(this.roomId);
      if (room != null)
        MasterCamera.Instance.EnterRoomCam(room, true);
      HUDPanelRef.UnlockButtons(new List<HUDPanel.Buttons>()
      {
        HUDPanel.Buttons.Shop
      });
      HUDPanelRef.HighLightShop(true);
      FurnitureItem furnitureWithId = room.GetFurnitureWithId(this.forceSelectedShopItem.ItemId);
      // An existing instance of the item is marked unplaced, removed from the room and destroyed,
      // so the newly placed one is the only copy.
      if (furnitureWithId != null)
      {
        ItemManager.Instance.SetItemPlaced(furnitureWithId.Data, false);
        room.RoomFurniture.RemoveItemFromRoom(furnitureWithId, false);
        UnityEngine.Object.Destroy(furnitureWithId.gameObject);
      }
      // The placement coroutine runs on MasterCamera.
      MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, this.forceSelectedShopItem as ShopFurnitureItem));
    }
  }

  private void OnFurniturePlaced()
  {
    this.TriggerComplete();
  }

  private IEnumerator DelayStartHandIE(float delay = 5f)
  {
    yield return new WaitForSecondsRealtime(delay);
    ItemPlacement.Instance.ShowHandOnBuy = true;
  }

  /// <summary>
  /// Enables the Done button and moves the hint hand from buy to Done, then shows the placed
  /// dialogue, whose end calls ShowReminderToPressDone.
  /// </summary>
  private void ItemPlaced()
  {
    ItemPlacement.Instance.LockFurnitureDone = false;
    ItemPlacement.Instance.ShowHandOnBuy = false;
    ItemPlacement.Instance.ShowHandOnDone = true;
    this.SetReminderTick(true);
    PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, this.placedDialogue, new DialoguePanel.DialogueCompleteDelegate(this.ShowReminderToPressDone), false);
  }

  private void ShowReminderToPressDone()
  {
    // No reminder is shown when DoneReminderText is empty.
    if (string.IsNullOrEmpty(this.DoneReminderText))
      return;
    this.SetReminderText(this.DoneReminderText);
  }

  public override void TriggerMoment()
  {
    base.TriggerMoment();
  }

  protected override void TriggerComplete()
  {
    ItemPlacement.Instance.onFurniturePlaced -= new ItemPlacement.FurniturePlacedDelegate(this.OnFurniturePlaced);
    this.SetReminderTick(true);
    PanelManager.Instance.GetPanel<QuestPopupPanel>().StoryMomentReminderVisibility(false);
    HUDPanelRef.HighLightShop(false);
    ItemPlacement.Instance.ForceBuyNextShow = false;
    ItemPlacement.Instance.ShowHandOnBuy = false;
    ItemPlacement.Instance.ShowHandOnDone = false;
    StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
    base.TriggerComplete();
  }
}
