/*
 * Guides a second furniture purchase with dialogue. PrepareMoment moves the camera into the living
 * room if needed, locks the store's close and main buttons and subscribes ShowDialogue to the
 * store opening. ShowDialogue unsubscribes itself, selects the forced item and plays dialogue
 * after half a second; the dialogue's end unlocks and pulses the buy button. Placing the item
 * switches the hand to Done through ItemPlaced. TriggerMoment plays completeDialogue, which then
 * calls TriggerComplete to restore the store and ItemPlacement flags.
 */
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Buy Second Furniture.asset", menuName = "KittyKeeper/StoryMoments/StoryMomentBuySecondFurniture")]
public class StoryMomentBuySecondFurniture : StoryMoment
{
    [SerializeField]
    private ShopItem forceSelectedShopItem;

    /// <summary>
    /// Lines shown after the store opens. completeDialogue plays on trigger, and its end completes
    /// the moment.
    /// </summary>
    [SerializeField]
    private DialogueComponent[] dialogue;
    [SerializeField]
    private DialogueComponent[] completeDialogue;

    private bool playingTapOnBuy;
    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;
        base.PrepareMoment(false);

        TempHideReminder();
        playingTapOnBuy = false;

        RoomManager room = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);

        ItemPlacement.Instance.ForceBuyNextShow = true;
        ItemPlacement.Instance.ShowHandOnBuy = true;
        // The camera moves only when it is not already on a room view, so an existing room camera
        // is kept even if it shows another room.
        if(MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
        {
            MasterCamera.Instance.EnterRoomCam(room, true);
        }

        StorePanel sp = (StorePanel)PanelManager.Instance.GetPanel(typeof(StorePanel));
        sp.LockClose();
        sp.LockMainButton();
        // Because ShowDialogue removes itself, the dialogue setup runs only on the first store
        // opening after preparation.
        sp.onShowDelegate += ShowDialogue;

        HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        // Assignment replaces any existing single-placement callback with ItemPlaced.
        hud.FurniturePurchasePopup.placeSingleItemDelegate = ItemPlaced;

        //Is this a restart?  If so we have cancelled this on the way down, and need to get it back
        if (firstMomentAfterRestart == true)
        {
            // Undoes a placement left from before the restart: the item is marked unplaced,
            // removed from the room and its object destroyed. The store is then reopened so the
            // step starts over.
            FurnitureItem item = room.GetFurnitureWithId(forceSelectedShopItem.ItemId);
            if(item != null)
            {
                ShopFurnitureItem data = item.Data;
                ItemManager.Instance.SetItemPlaced(data, false);
                room.RoomFurniture.RemoveItemFromRoom(item, false);
                Destroy(item.gameObject);
            }
            PanelManager.Instance.ShowPanel(typeof(StorePanel),false);
        }

    }

    /// <summary>
    /// Turns off the story reminder on the quest popup, toggling the popup object off and back on
    /// around the call.
    /// </summary>
    void TempHideReminder()
    {
        GameObject go = PanelManager.Instance.GetPanel<QuestPopupPanel>().gameObject;
        go.SetActive(false);
        PanelManager.Instance.GetPanel<QuestPopupPanel>().StoryMomentReminderVisibility(false);
        new WaitForSeconds(0.5f);
        go.SetActive(true);
    }

    /// <summary>
    /// After placement, ticks the reminder, unlocks the Done action, moves the hint hand from Buy
    /// to Done and shows the done reminder text.
    /// </summary>
    private void ItemPlaced()
    {
        SetReminderTick(true);
        ItemPlacement.Instance.LockFurnitureDone = false;
        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = true;
        SetReminderText(DoneReminderText);
    }

    private void ShowDialogue()
    {

        MKLog.Log("SHOW THE DIALOGUE", "yellow");

        LockDownPanel();

        StorePanel sp = (StorePanel)PanelManager.Instance.GetPanel(typeof(StorePanel));
        sp.onShowDelegate -= ShowDialogue;
        StoryMomentManager.Instance.StartCoroutine(ShowDialogueIE());
    }

    /// <summary>
    /// Waits half a second of real time before the dialogue; LockDownPanel has already selected the
    /// item by then.
    /// </summary>
    private IEnumerator ShowDialogueIE()
    {
        yield return new WaitForSecondsRealtime(.5f);

        MKLog.Log("SHOW THE DIALOGUE2 ", "yellow");
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogue, DialogueComplete, true);

    }

    /// <summary>
    /// Only after the dialogue ends can the player press the main button.
    /// </summary>
    private void DialogueComplete()
    {
        StorePanel sp = (StorePanel)PanelManager.Instance.GetPanel(typeof(StorePanel));
        sp.PulseMainButton();
        sp.UnlockMainButton();
        playingTapOnBuy = true;
    }


    public override void TriggerMoment()
    {
        base.TriggerMoment();
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, completeDialogue, TriggerComplete, false);
    }

    /// <summary>
    /// Clears every ItemPlacement flag this moment set, then restores the store's normal closing.
    /// </summary>
    protected override void TriggerComplete()
    {
        StorePanel sp = (StorePanel)PanelManager.Instance.GetPanel(typeof(StorePanel));
        sp.SetCloseToNormal();
       

        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = false;
        ItemPlacement.Instance.ForceBuyNextShow = false;
        SetReminderTick(true);
        base.TriggerComplete();
    }

    /// <summary>
    /// Jumps to the forced item's subcategory (SubCategory minus one), makes its cell interactable
    /// and selected, and points a hand at the main button. That button stays locked until
    /// DialogueComplete.
    /// </summary>
    void LockDownPanel()
    {
        StorePanel sp = (StorePanel)PanelManager.Instance.GetPanel(typeof(StorePanel));
        sp.LockDown(0,true,-99,-99,true,true,false);
        sp.ForceSubCategory((int)((ShopFurnitureItem)forceSelectedShopItem).SubCategory - 1);
        InventoryShopPanelCell cell = ((StorePanelFurnitureContainer)sp.CurrentInventoryCategoryContainer).GetCellForItem(forceSelectedShopItem);
        if (cell != null)
        {
            cell.Interactable = true;
            cell.OnCellSelected();
        }
        sp.ShowFTUHandOnMainButton();
    }
}
