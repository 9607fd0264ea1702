/*
 * Puts the house into room-picking mode for placing furniture, giving treats or housing a kitty,
 * and reports the choice through one-shot delegates. A caller sets the delegates, then calls a
 * Configure variant, which sets the mode flags and calls Show; OnShow hides HUD parts and the
 * quest UI and enables room renderers for the mode. OnConfirm, OnCancel and OnCollection each
 * invoke their delegate at most once, clear it and hide, and OnHide restores the HUD, choosing
 * whether to bring back the drawer and quest UI from the placement flag and whether the choice was
 * cancelled.
 */
using System.Collections;
using TorvaRa;
using UnityEngine;

public class RoomSelectorPanel : Panel
{
    public delegate void OnConfirmDelegate(RoomManager room);
    public delegate void OnCancelDelegate();
    public delegate void OnCollectionDelegate();

    /// <summary>
    /// Static, so shared by every instance: while true, NextAvailableRoomPosition also accepts
    /// rooms with fewer than 3 additional cats.
    /// </summary>
    public static bool checkForExpansion = true;
    public OnConfirmDelegate confirmDelegate;
    public OnCancelDelegate cancelDelegate;
    public OnCollectionDelegate collectionDelegate;

    [SerializeField] private KittyButton closeButton;
    [SerializeField] private KittyButton collectionButton;
    [SerializeField] private KittyButton shopButton;
    /// <summary>
    /// Set by each Configure variant and not reset on hide, so it keeps its last value until the
    /// next configure call.
    /// </summary>
    private bool selectingForFurniturePlacement;
    private bool confirmButtonInput;
    private ShopItem item;
    private bool messageOnce;
    private bool selectingForTreat;
    /// <summary>
    /// Set true by OnCancel and OnCollection and false only when a placement confirm invokes its
    /// delegate; it keeps its value across openings and decides in OnHide whether the drawer and
    /// quest UI come back.
    /// </summary>
    private bool cancelled;

    public RoomManager SelectedRoom
    {
        get; set;
    }

    public bool IsSelecting { get; private set; }

    public bool ConfirmButtonInput { get { return confirmButtonInput; } }

    public KittyButton CloseButton { get { return closeButton; } }

    public CustomKittyAttributes SelectedKitty { get; private set; }

    private HUDPanel hudPanel;

    private bool restoreQuestCellsOnClose = true;
    public bool RestoreQuestCellsOnClose { get { return restoreQuestCellsOnClose; } set { restoreQuestCellsOnClose = value; } }
    private HUDPanel HUDPanelRef
    {
        get
        {
            if (hudPanel == null)
            {
                hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
            }
            return hudPanel;
        }
    }

    /// <summary>
    /// The cancel delegate is replaced too, so omitting it clears any earlier one.
    /// </summary>
    public void SetConfirmDelegate(OnConfirmDelegate confirmDelegate, OnCancelDelegate cancelDelegate = null)
    {
        this.confirmDelegate = confirmDelegate;
        this.cancelDelegate = cancelDelegate;
    }

    public void SetCollectionDelegate(OnCollectionDelegate collectionDelegate)
    {
        this.collectionDelegate = collectionDelegate;
    }

    /// <summary>
    /// Closing is locked unless dailyRewardFTU is true, but OnShow unlocks it again once all
    /// tutorial groups are completed.
    /// </summary>
    public void Configure(bool placingItem = false, bool dailyRewardFTU = false)
    {
        SelectedRoom = null;
        selectingForFurniturePlacement = placingItem;
        LockClose(!dailyRewardFTU);
        Show();
    }

    public void ConfigureForTreats()
    {
        SelectedRoom = null;
        selectingForFurniturePlacement = false;
        selectingForTreat = true;
        Show();
    }

    public void ConfigureWithCollection(CustomKittyAttributes kitty)
    {
        SelectedKitty = kitty;
        SelectedRoom = null;
        collectionButton.gameObject.SetActive(true);
        // The collection shortcut is visible but inert until every tutorial group is completed;
        // OnHide hides it again.
        collectionButton.Interactable = StoryMomentManager.Instance.AllTutorialGroupsCompleted();
        selectingForFurniturePlacement = false;
        SetupCameraPosition();
        Show();
    }
    public void ConfigureWithShop(ShopItem item)
    {
        this.item = item;
        SelectedRoom = null;
        shopButton.gameObject.SetActive(true);
        shopButton.Interactable = StoryMomentManager.Instance.AllTutorialGroupsCompleted();
        selectingForFurniturePlacement = true;
        SetupCameraPosition();
        Show();
    }

    public void SetKittyAttributes(CustomKittyAttributes kitty)
    {
        SelectedKitty = kitty;
    }

    /// <summary>
    /// A forced single room jumps the camera straight to that room's node; otherwise the move waits
    /// for the end of the frame on HouseController's coroutine.
    /// </summary>
    private void SetupCameraPosition()
    {
        RoomManager roomNeedingMoreCats = null;
        if (!string.IsNullOrEmpty(RoomSelectionManager.Instance.ForceSingleRoomID))
        {
            roomNeedingMoreCats = HouseController.Instance.GetRoom(RoomSelectionManager.Instance.ForceSingleRoomID);
        }

        if (roomNeedingMoreCats != null)
        {
            MasterCamera.Instance.SetPassiveCamPosition(roomNeedingMoreCats.RoomCameraNode.cameraPosition.position, false);
        }
        else
        {
            HouseController.Instance.StartCoroutine(UpdateCameraPosition());
        }
    }

    private IEnumerator UpdateCameraPosition()
    {
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.SetPassiveCamPosition(NextAvailableRoomPosition(), false);
    }

    /// <summary>
    /// Returns the centre of the first renovated room that has space or, while checkForExpansion is
    /// set, has fewer than 3 additional cats; with none found it falls back to a fixed position.
    /// </summary>
    private Vector3 NextAvailableRoomPosition()
    {
        foreach (RoomManager room in HouseController.Instance.RoomsRenovated)
        {
            if (room == null) continue;
            if (room.HasAvailableRoom)
            {
                Bounds roomArea = room.GetBounds(false);
                return roomArea.center;     
            }
            
            if (checkForExpansion && room.RoomKitties.AdditionalNumberOfCats < 3)
            {
                return room.GetBounds(false).center;
            }
        }

        return new Vector3(2.0f, 0.0f, -8.0f);
    }

    protected override void OnShow()
    {
        base.OnShow();

        HUDPanelRef.SlidingDrawer.gameObject.SetActive(false);

        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            closeButton.Interactable = true;
        }

        HUDPanelRef.ToggleButtonPanels(false);
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(false, false);
        Singleton<RoomSelectionManager>.Instance.EnableRenderersForRenovated(selectingForFurniturePlacement, true, selectingForTreat);

        this.IsSelecting = true;
    }

    protected override void OnHide()
    {
        // Clears the treat flag and confirm input but keeps the placement and cancelled flags,
        // which the checks below read.
        this.IsSelecting = false;
        Singleton<RoomSelectionManager>.Instance.DisableRenderers(true);
        collectionButton.gameObject.SetActive(false);
        shopButton.gameObject.SetActive(false);
        messageOnce = false;

        // When this panel is closed, show the HUD again
        HUDPanelRef.ToggleButtonPanels(true);

        // Some panels such as the TheoPanel don't want the quest button to be restored on this panel's close
        if (RestoreQuestCellsOnClose)
        {
            // When the room selector panel closes, we want to show quest panel again unless they selected a room to place an item
            if (!selectingForFurniturePlacement || (selectingForFurniturePlacement && cancelled))
            {
                Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(true, true);
            }
        }
        selectingForTreat = false;
        confirmButtonInput = false;

        // We only want to re-show the drawer when they have cancelled the item placement, or we have opened this panel normally by clicking the rooms button.
        if (!selectingForFurniturePlacement || (selectingForFurniturePlacement && cancelled))
        {
            HUDPanelRef.SlidingDrawer.gameObject.SetActive(true);
        }

        base.OnHide();
    }

    /// <summary>
    /// confirmButtonInput becomes true only when a cancel delegate ran; cancelled is set before
    /// Hide so OnHide restores the drawer and quest UI.
    /// </summary>
    public void OnCancel()
    {
        if (cancelDelegate != null)
        {
            cancelDelegate.Invoke();
            cancelDelegate = null;
            confirmButtonInput = true;
        }

        cancelled = true;

        Hide();
    }

    public void OnCollection()
    {
        if (collectionDelegate != null)
        {
            collectionDelegate.Invoke();
            collectionDelegate = null;
            confirmButtonInput = true;
        }
        ItemPlacement.Instance.ResetFurnitureEditMode();
        cancelled = true;
        Hide();
    }

    /// <summary>
    /// With no room selected it just hides. Placement and treat modes pass the room to the
    /// delegate; the normal mode passes it only for a room that is not full and only once per
    /// opening, and sends a full room to ProcessFullRoom. The delegate is cleared afterwards in
    /// every case, so callers must set it again before the next use.
    /// </summary>
    public void OnConfirm()
    {
        if (SelectedRoom == null)
        {
            Hide();
            return;
        }
        MKAudioManager.Play("select room", Utils.SoundLibraries.Sounds);
        if (selectingForFurniturePlacement)
        {
            if (confirmDelegate != null)
            {
                confirmDelegate.Invoke(SelectedRoom);
                cancelled = false;
            }
        }
        else if (selectingForTreat)
        {
            if (confirmDelegate != null)
            {
                confirmDelegate.Invoke(SelectedRoom);
                messageOnce = true;
            }
        }
        else
        {
            if (confirmDelegate != null && !SelectedRoom.IsFullRoom && !messageOnce)
            {
                confirmDelegate.Invoke(SelectedRoom);
                messageOnce = true;
            }
            else if(SelectedRoom.IsFullRoom && !messageOnce)
            {
                ProcessFullRoom();
            }

            MasterCamera.Instance.CatAndFurnitureVisibility(CameraNode.CameraNodeTypes.Pan);
        }
        
        confirmDelegate = null;
        Hide();
    }

    /// <summary>
    /// The limit message appears only when the room's extra cats have reached the house's per-room
    /// allowance; either way the selection is cancelled, and messageOnce is set after OnCancel's
    /// hide has reset it.
    /// </summary>
    private void ProcessFullRoom()
    {
        if (SelectedRoom.AdditionalNumberOfCats >= PlayerDataManager.Instance.House.AdditionalCatsAllowedPerRoom)
        {
            MessagePanel message = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
            message.SetMessageDelegate(() =>
            {
            });
        }

        OnCancel();
        messageOnce = true;
    }

    public void LockClose(bool lockClose = true)
    {
        closeButton.Interactable = !lockClose;
    }

    /// <summary>
    /// Back behaves like cancel, but only while the close button is interactable.
    /// </summary>
    public override void OnBackPressed()
    {
        if (closeButton != null && closeButton.Interactable)
        {
            OnCancel();
        }
    }


}
