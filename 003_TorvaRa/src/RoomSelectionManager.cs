/*
 * Puts the renovated rooms into a tap-to-pick mode and turns a tap into a room choice for the room
 * selector panel. EnableRenderersForRenovated switches the house state machine to
 * RoomSelectionState, marks each renovated room's overlay as valid or invalid, and registers a tap
 * recognizer. A tap raycasts against the room-selection layer, stores the hit room on the panel
 * and confirms it. DisableRenderers undoes the mode: it hides overlays and count popups, clears
 * the single-room restriction and the recognizer, and exits the selection state if it is still
 * current.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class RoomSelectionManager : Singleton<RoomSelectionManager> {
    [Header("Materials")]
    [SerializeField]
    private Material validMaterial;

    [SerializeField]
    private Material invalidMaterial;

    [SerializeField]
    private Material lockedMaterial;

    private TKTapRecognizer tapRecognizer;
    private bool isSelectingRoom;
    private RoomSelectorPanel roomSelectorPanel;

    /// <summary>
    /// Empty means no restriction. Any other value limits valid overlays and accepted taps to the
    /// room whose RoomNumber equals it. DisableRenderers resets it, so it has to be set again
    /// before each enable call.
    /// </summary>
    private string forceSingleRoomId = string.Empty;

    #region Properties

    public Material ValidOverlay {
        get { return validMaterial; }
    }

    public Material InvalidOverlay {
        get { return invalidMaterial; }
    }

    public Material LockedOverlay {
        get { return lockedMaterial; }
    }

    public bool IsSelectingRoom {
        get { return isSelectingRoom; }
    }

    public string ForceSingleRoomID {
        get {
            return forceSingleRoomId;
        }
        set {
            forceSingleRoomId = value;
        }
    }

    /// <summary>
    /// The panel is looked up on first use and then cached. Unity's overloaded null check makes a
    /// destroyed panel look null, so it is fetched again.
    /// </summary>
    private RoomSelectorPanel RoomSelectorPanelRef {
        get {
            if (roomSelectorPanel == null) {
                roomSelectorPanel = PanelManager.Instance.GetPanel<RoomSelectorPanel>();
            }

            return roomSelectorPanel;
        }
    }

    #endregion

    #region Enable / Disable renderers

    /// <summary>
    /// Sets all renovated rooms as visible and displays a silhouette on them
    /// </summary>
    public void EnableRenderersForRenovated(bool isFurniture,
                                            bool hideInvalid,
                                            bool isTreat) {

        // The state changes before any overlay is shown. DisableRenderers later exits this state
        // only if it is still the current one.
        HouseController.Instance.StateMachine.ChangeState(new RoomSelectionState());

        isSelectingRoom = true;

        foreach (RoomManager room in HouseController.Instance.RoomsRenovated) {
            // A full room is marked invalid only when neither isFurniture nor isTreat is set.
            // Otherwise a full room takes the same forced-room check as any other. Example: a full
            // room with isTreat true shows valid unless ForceSingleRoomID names another room.
            if (room.IsFullRoom && !isFurniture && !isTreat) {
                                        
                room.RoomSelectionOverlay.ShowInvalid();

                if (!isFurniture && !isTreat) {
                    room.ShowRoomCountPopup(true);
                }
            } else {
                // The room count popup only matters outside furniture and treat selection. A room
                // excluded by the forced id has its popup turned off explicitly.
                if (forceSingleRoomId == string.Empty || room.RoomNumber == forceSingleRoomId) {
                    room.RoomSelectionOverlay.ShowValid();

                    if (!isFurniture && !isTreat) {
                        room.ShowRoomCountPopup(true);
                    }
                } else {
                    room.RoomSelectionOverlay.ShowInvalid();

                    if (!isFurniture && !isTreat) {
                        room.ShowRoomCountPopup(false);
                    }
                }
            }
        }

        // A new tap recognizer is added on every call; DisableRenderers removes it again.
        ConfigureTap();
    }

    /// <summary>
    /// Disables all renders from visibility
    /// </summary>
    public void DisableRenderers(bool hideInvalid) {
        foreach (RoomManager room in HouseController.Instance.RoomsRenovated) {
            // Entries can compare equal to null once their objects are destroyed, so they are
            // skipped instead of dereferenced.
            if (room == null) {
                continue;
            }

            room.RoomSelectionOverlay.Hide();
            room.ShowRoomCountPopup(false);
        }

        isSelectingRoom = false;
        forceSingleRoomId = string.Empty;

        if (tapRecognizer != null) {
            TouchKit.removeGestureRecognizer(tapRecognizer);
            tapRecognizer = null;
        }

        // Exit runs only while RoomSelectionState is still current, so a state the caller has
        // already moved to is left alone.
        if (HouseController.Instance.StateMachine.IsState(typeof(RoomSelectionState))) {
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }
    }

    private void CheckRoomSelection(Vector3 position) {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(position);

        // Only colliders on the room-selection layer can be hit, because the layer index from
        // NameToLayer is shifted into a one-bit mask.
        if (Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer(Utils.LayerMasks.RoomSelection))) {
            RoomSelectionOverlay overlay = hit.transform.gameObject.GetComponent<RoomSelectionOverlay>();

            if (overlay != null) {
                // A hit on a room that is not renovated, or on a room other than the forced one,
                // returns quietly. Selection stays active and the player can tap again.
                if (HouseController.Instance.IsRoomRenovated(overlay.Room.RoomNumber)) {
                    if (forceSingleRoomId != string.Empty && overlay.Room.RoomNumber != forceSingleRoomId) {
                        return;
                    }

                    // The room is stored on the panel first and only then is the panel's confirm
                    // path run.
                    RoomSelectorPanelRef.SelectedRoom = overlay.Room;
                    RoomSelectorPanelRef.OnConfirm();
                }
            }
        }
    }

    private void ConfigureTap() {
        tapRecognizer = new TKTapRecognizer();
        // Taps are ignored while the main camera is still tweening or the panel reports
        // ConfirmButtonInput. This way a camera move or a confirm press does not also pick a room.
        tapRecognizer.gestureRecognizedEvent += (TKTapRecognizer r) => {
            // ignore if tween is running on camera set
            if (DOTween.IsTweening(MasterCamera.Instance.MainCam)) {
                return;
            }

            if (!RoomSelectorPanelRef.ConfirmButtonInput) {
                // The touch location is a screen point, which CheckRoomSelection turns into a ray
                // from Camera.main.
                CheckRoomSelection(tapRecognizer.touchLocation());
            }
        };
        TouchKit.addGestureRecognizer(tapRecognizer);
    }

    #endregion
}
