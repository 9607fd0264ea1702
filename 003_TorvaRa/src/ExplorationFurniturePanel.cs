/*
 * Places a furniture reward in the house and then runs a completion callback. In pan camera mode,
 * with a room selector available, the choice of room goes to RoomSelectorPanel. Confirming a room
 * runs PlaceFurnitureItem, which waits a few frames, locks furniture adding, moves the camera into
 * the room and starts placement; the panel hides when placement completes. Otherwise the item is
 * placed directly. OnHide reverses the setup, invokes the callback and leaves DailyRewardsState if
 * it is the current state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExplorationFurniturePanel : Panel
{
    private ShopFurnitureItem item;
    private Action onComplete;

    public void Show(ShopFurnitureItem furnitureItem, Action onCompleteCallback)
    {
        Show();
        // The callback and item are stored after Show(), and the rest of this method and OnHide
        // use them.
        this.onComplete = onCompleteCallback;
        item = furnitureItem;

        if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan)
        {
            RoomSelectorPanel rsp = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
            if (rsp != null)
            {
                rsp.Configure(true, false);
                rsp.ConfigureWithShop(item);
                rsp.RestoreQuestCellsOnClose = false;
                // Collecting or cancelling in the room selector hides this panel, which also runs
                // onComplete.
                rsp.SetCollectionDelegate(Hide);
                rsp.SetConfirmDelegate((room) => {
                    ItemPlacement.Instance.SetCompletionDelegate(Hide);
                    MasterCamera.Instance.StartCoroutine(PlaceFurnitureItem(room));
                }, Hide);
                // The room selector takes over placement, so the direct placement below is
                // skipped.
                return; // We don't need to do any more configuration if our item is in a room
            }
        }

        // Only get here if no rooms available
        if (item.GetType() == typeof(ShopFurnitureItem))
        {
            ItemPlacement.Instance.SetCompletionDelegate(Hide);
            ItemPlacement.Instance.PlaceFurnitureItem(item);
        }
        
    }

    protected override void OnHide()
    {
        base.OnHide();

        RoomSelectorPanel rsp = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        if (rsp != null)
        {
            rsp.RestoreQuestCellsOnClose = true;
        }

        // Furniture adding is unlocked on every hide, including hides that never set the lock.
        ItemPlacement.Instance.LockFurnitureAdd = false;

        if (onComplete != null)
        {
            // The callback runs once per hide, whatever path led to the hide.
            onComplete();
        }

        if (HouseController.Instance.StateMachine.IsState(typeof(DailyRewardsState)))
        {
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }
    }

    private IEnumerator PlaceFurnitureItem (RoomManager room) 
    {
        // Two end-of-frame waits come before the lock and camera change, and two more before
        // placement starts.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ItemPlacement.Instance.LockFurnitureAdd = true;
        MasterCamera.Instance.EnterRoomCam(room);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Completing placement in the chosen room also closes the map panel and releases the lock.
        ItemPlacement.Instance.SetCompletionDelegate(() =>
        {
            Singleton<PanelManager>.Instance.HidePanel(typeof(MapPanel));
            Hide();
            ItemPlacement.Instance.LockFurnitureAdd = false;
        });
        ItemPlacement.Instance.PlaceFurnitureItem(item);
    }

    public override void OnBackPressed() { }
}
