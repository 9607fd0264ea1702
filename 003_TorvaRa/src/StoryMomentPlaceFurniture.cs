/*
 * Walks the player through buying and placing a set shop item in a room. Preparing forces the buy
 * flow, arms a delayed buy hand and routes the purchase popup's single-place callback to
 * ItemPlaced. Outside placement mode it also removes any existing copy of the item before starting
 * placement. ItemPlaced moves the hint to the done button and shows dialogue, and TriggerComplete
 * stops the pending hint and resets every placement flag this moment set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentPlaceFurniture")]
public class StoryMomentPlaceFurniture : StoryMoment
{
    [SerializeField] private ShopItem forceSelectedShopItem;
    [SerializeField] private DialogueComponent[] placedDialogue;

    [SerializeField] private string roomId;

    private Coroutine delayStartHandCoroutine;

    public override bool IsUIMoment() { return false; }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) { return; }
        base.PrepareMoment();

        ItemPlacement.Instance.ForceBuyNextShow = true;
        delayStartHandCoroutine = StoryMomentManager.Instance.StartCoroutine(DelayStartHandIE());

        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        hudPanel.FurniturePurchasePopup.placeSingleItemDelegate = ItemPlaced;

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Placement)
        {
            RoomManager room = HouseController.Instance.GetRoom(roomId);
            if (room != null)
            {
                MasterCamera.Instance.EnterRoomCam(room, true);
            }

            HUDPanel hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
            hud.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Shop });
            hud.HighLightShop(true);

            // Any copy already in the room is unmarked as placed, removed and destroyed, so the
            // forced item is placed afresh.
            FurnitureItem placedItem = room.GetFurnitureWithId(forceSelectedShopItem.ItemId);
            if(placedItem != null)
            {
                ItemManager.Instance.SetItemPlaced(placedItem.Data, false);
                room.RoomFurniture.RemoveItemFromRoom(placedItem, false);
                Destroy(placedItem.gameObject);
            }
            MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, forceSelectedShopItem as ShopFurnitureItem));
        }
    }

    /// <summary>
    /// Turns on the buy hand after 5 seconds of unscaled time. TriggerComplete stops this coroutine
    /// if it has not yet run.
    /// </summary>
    IEnumerator DelayStartHandIE()
    {
        yield return new WaitForSecondsRealtime(5f);
        ItemPlacement.Instance.ShowHandOnBuy = true;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    private void ItemPlaced()
    {
        // Once the item is placed, Done is unlocked and the hint moves from the buy button to the
        // done button.
        ItemPlacement.Instance.LockFurnitureDone = false;
        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = true;
        SetReminderTick();

        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, placedDialogue, ShowReminderToPressDone);
    }

    private void ShowReminderToPressDone()
    {
        // The done reminder appears only after the dialogue closes, and only when DoneReminderText
        // is not empty.
        if(string.IsNullOrEmpty(DoneReminderText) == false) { SetReminderText(DoneReminderText); }
    }

    protected override void TriggerComplete()
    {
        if (delayStartHandCoroutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(delayStartHandCoroutine);
            delayStartHandCoroutine = null;
        }

        SetReminderTick();

        HUDPanel hudPanel = (HUDPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.HighLightShop(false);

        ItemPlacement.Instance.ForceBuyNextShow = false;
        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = false;
        base.TriggerComplete();
    }
}
