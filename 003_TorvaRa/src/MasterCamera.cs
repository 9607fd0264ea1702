/*
 * Keeps one follow transform on the active camera node and turns touch input into pan, pinch-zoom
 * and turn each frame. The Enter methods set HouseController's current room, pick a node and then
 * show or hide cats and furniture to suit the view. SetCameraNode resets zoom and rotation from
 * the node's initial values and raises onCameraNodeTypeChanged only when the view type changes.
 * LateUpdate applies gestures using the current node's speeds, bounds and limits, gated by the
 * public locks and four private gesture flags. A forced room selection is a one-shot restriction
 * that the next accepted EnterRoomCam consumes.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Moves the house camera between its views: the pan view over the whole house, a room, the
/// furniture placement view of a room and the kitty cam. The view follows the current camera
/// node; the locks let story moments keep the player where they are.
/// </summary>
public class MasterCamera : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points at this camera, so a newer
    /// camera's instance is not wiped.
    /// </summary>
    public static MasterCamera Instance { get; private set; }

    public delegate void CameraNodeTypeChangedDelegate(CameraNode.CameraNodeTypes camType);
    /// <summary>
    /// Raised only when the view type differs from the previous one, so going from one room to
    /// another raises nothing.
    /// </summary>
    public static event CameraNodeTypeChangedDelegate onCameraNodeTypeChanged;

    public delegate void ZoomedToRoomDelegate();
    /// <summary>
    /// Raised only after entering a room that SetForceRoomSelection required.
    /// </summary>
    public static event ZoomedToRoomDelegate zoomedToRoomDelegate;

    [SerializeField]
    private Camera mainCam;
    [SerializeField]
    private Camera uiCam;
    [SerializeField]
    private Camera worldSpaceUICam;
    [SerializeField]
    private Transform camFollowObject;
    [SerializeField]
    private CameraNode panCameraNode;

    /// <summary>
    /// Starts as Pan, matching the pan node that Awake makes current.
    /// </summary>
    private CameraNode.CameraNodeTypes currentCamType = CameraNode.CameraNodeTypes.Pan;
    /// <summary>
    /// While non-empty, EnterRoomCam refuses every other room; the first accepted entry clears it.
    /// </summary>
    private string forceRoomSelection;
    private bool lockPan;
    private bool lockTap;
    private bool lockPinch;
    private bool lockRotate;
    /// <summary>
    /// Reset from the node's initialZoom; it reaches mainCam.fieldOfView only in LateUpdate's pinch
    /// step.
    /// </summary>
    private float zoom;
    /// <summary>
    /// Yaw in degrees; panning turns the drag by it so drags follow the rotated view.
    /// </summary>
    private float yRotation;
    private TKTapRecognizer tapRecognizer;

    public Camera MainCam => mainCam;
    public Camera UiCam => uiCam;
    public Camera WorldSpaceUICam => worldSpaceUICam;
    public Transform CamFollowObject => camFollowObject;

    public CameraNode CameraNode { get; private set; }
    public CameraNode.CameraNodeTypes CurrentCamType => currentCamType;
    public KittyController CurrentKittyCamKitty { get; private set; }

    /// <summary>
    /// Recomputed each LateUpdate; once on, it stays on while one finger is down, even on frames
    /// where that finger does not move.
    /// </summary>
    public bool PanningActive { get; private set; }
    public bool PauseGestures { get; set; }
    public bool LockCamera { get; set; }
    public bool LockPlayerInPan { get; set; }
    public bool LockPlayerInRoom { get; set; }
    public bool LockPlayerInKitty { get; set; }
    public bool LockKittyTap { get; set; }
    public bool LockKittyDrag { get; set; }
    public bool LockSuitcaseTouch { get; set; }
    public bool IgnoreNextShowCatMenu { get; set; }

    private void Awake()
    {
        Instance = this;
        CameraNode = panCameraNode;
        ConfigureTap();
    }

    private void OnDestroy()
    {
        // ConfigureTap registered this recognizer with TouchKit, so it is removed here to stop
        // taps reaching a destroyed camera.
        TouchKit.removeGestureRecognizer(tapRecognizer);
        if (Instance == this)
        {
            Instance = null;
        }
    }

    #region Views
    public void EnterPanCam(bool instant = false)
    {
        // With no kitty and no current room, CatAndFurnitureVisibility takes its pan branch and
        // shows every room.
        CurrentKittyCamKitty = null;
        if (HouseController.Instance != null)
        {
            HouseController.Instance.CurrentRoom = null;
        }

        SetCameraNode(panCameraNode, CameraNode.CameraNodeTypes.Pan, instant);
        CatAndFurnitureVisibility(CameraNode.CameraNodeTypes.Pan);
    }

    public void ReturnToPan(bool instant = false)
    {
        EnterPanCam(instant);
    }

    /// <summary>
    /// While a story moment forces a room, only that room can be entered.
    /// </summary>
    public void EnterRoomCam(RoomManager room, bool instant = false)
    {
        if (room == null)
        {
            return;
        }

        // With the forced room "3", entering room "5" returns without changing anything, while
        // entering "3" goes on.
        if (!string.IsNullOrEmpty(forceRoomSelection) && forceRoomSelection != room.RoomNumber)
        {
            return;
        }

        // Read before clearing so the zoomed-to-room event can still fire once the restriction is
        // lifted.
        bool forced = !string.IsNullOrEmpty(forceRoomSelection);
        forceRoomSelection = null;

        CurrentKittyCamKitty = null;
        HouseController.Instance.CurrentRoom = room;
        SetCameraNode(room.RoomCameraNode, CameraNode.CameraNodeTypes.Room, instant);
        CatAndFurnitureVisibility(CameraNode.CameraNodeTypes.Room);
        room.Entered();

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.ZoomedToRoom);
        if (forced && zoomedToRoomDelegate != null)
        {
            zoomedToRoomDelegate();
        }
    }

    public void ReturnToRoom(bool instant = false)
    {
        RoomManager room = HouseController.Instance.CurrentRoom;
        // Falls back to the room of the cat in kitty cam, then to the pan view when neither is
        // known.
        if (room == null && CurrentKittyCamKitty != null)
        {
            room = CurrentKittyCamKitty.Room;
        }

        if (room == null)
        {
            EnterPanCam(instant);
            return;
        }

        // Going through EnterRoomCam keeps any forced room in force; if the room is refused, the
        // camera stays where it is.
        EnterRoomCam(room, instant);
    }

    public void EnterFurnitureCam(RoomManager room)
    {
        if (room == null)
        {
            return;
        }

        CurrentKittyCamKitty = null;
        HouseController.Instance.CurrentRoom = room;
        // The type becomes Placement, but visibility uses the room rule, so only this room's cats
        // and furniture stay shown.
        SetCameraNode(room.RoomFurniturePlacementNode, CameraNode.CameraNodeTypes.Placement, false);
        CatAndFurnitureVisibility(CameraNode.CameraNodeTypes.Room);
    }

    public void EnterKittyCam(KittyController kitty, bool dismissPanel = true, bool ignoreRoom = false)
    {
        if (kitty == null)
        {
            return;
        }

        if (dismissPanel)
        {
            Panel activePanel = Singleton<PanelManager>.Instance.GetActivePanel();
            // A HUD panel stays up; any other active panel is hidden.
            if (activePanel != null && !(activePanel is HUDPanel))
            {
                activePanel.Hide();
            }
        }

        if (!ignoreRoom && kitty.Room != null)
        {
            HouseController.Instance.CurrentRoom = kitty.Room;
            CatAndFurnitureVisibility(CameraNode.CameraNodeTypes.Room);
        }

        CurrentKittyCamKitty = kitty;
        // The node comes from the cat's children; if it has none, CameraNode becomes null, the
        // follow object does not move and LateUpdate ignores gestures until another node is set.
        SetCameraNode(kitty.GetComponentInChildren<CameraNode>(), CameraNode.CameraNodeTypes.Kitty, false);

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.EnterKittyCam);
    }

    private void SetCameraNode(CameraNode node, CameraNode.CameraNodeTypes camType, bool instant)
    {
        // Compared before the type is overwritten.
        bool changed = currentCamType != camType;
        CameraNode = node;
        currentCamType = camType;

        if (node != null)
        {
            zoom = node.initialZoom;
            yRotation = node.initialRotation;
            // Uses the node's cameraPosition when set, otherwise the node's own position.
            MoveFollowObject(node.cameraPosition != null ? node.cameraPosition.position : node.transform.position);
        }

        if (changed && onCameraNodeTypeChanged != null)
        {
            onCameraNodeTypeChanged(camType);
        }
    }

    /// <summary>
    /// In the pan view every room shows its cats and furniture; in a room only that room does.
    /// </summary>
    public void CatAndFurnitureVisibility(CameraNode.CameraNodeTypes camType)
    {
        HouseController house = HouseController.Instance;
        if (house == null)
        {
            return;
        }

        // Every view but pan with a known room only hides what lies outside it, and the return
        // skips showing anything.
        if (camType != CameraNode.CameraNodeTypes.Pan && house.CurrentRoom != null)
        {
            house.HideFurnitureOutsideRoom(house.CurrentRoom);
            house.HideCatsOutsideRoom(house.CurrentRoom);
            return;
        }

        house.HideAllFurniture(true);
        foreach (RoomManager room in house.AllRooms())
        {
            foreach (FurnitureItem item in room.RoomFurniture.LoadedItems)
            {
                if (item != null)
                {
                    item.SetRenderersActive(true);
                }
            }

            foreach (KittyController kitty in room.RoomKitties.KittiesInRoom)
            {
                if (kitty != null)
                {
                    kitty.ShowCat();
                }
            }
        }
    }
    #endregion

    #region Position
    public void SetPassiveCamPosition(Vector3 position, bool instant = false)
    {
        // The instant flag is not read; the move always happens at once.
        MoveFollowObject(position);
    }

    public IEnumerator CenterOnRoom(RoomManager room)
    {
        if (room == null)
        {
            yield break;
        }

        if (currentCamType != CameraNode.CameraNodeTypes.Pan)
        {
            // The pan view is entered first, and the position is set a frame end later. This reads
            // room.RoomCameraNode.cameraPosition directly, so it must be assigned.
            ReturnToPan(false);
        }

        yield return new WaitForEndOfFrame();
        SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position, false);
    }

    /// <summary>
    /// The placement view can be dragged along, but not out of the node's bounds.
    /// </summary>
    public void MoveRoomPlacementCam(Vector3 delta)
    {
        if (camFollowObject == null)
        {
            return;
        }

        // Only x and z of the delta are used, so the camera height stays fixed.
        Vector3 position = camFollowObject.position + new Vector3(delta.x, 0.0f, delta.z);
        if (CameraNode != null && CameraNode.Bounds.size != Vector3.zero)
        {
            // A zero-size bounds means no limit; otherwise, with bounds spanning x from -5 to 5, a
            // target x of 7 becomes 5.
            position = CameraNode.Bounds.ClosestPoint(position);
        }
        camFollowObject.position = position;
    }

    public void ResetDefaultCamNodePosition()
    {
        if (CameraNode != null)
        {
            zoom = CameraNode.initialZoom;
            yRotation = CameraNode.initialRotation;
            MoveFollowObject(CameraNode.cameraPosition != null ? CameraNode.cameraPosition.position : CameraNode.transform.position);
        }
    }

    public void ForceCameraZoom(float forcedZoom)
    {
        // The field of view does not change until the next pinch writes zoom to the camera.
        zoom = forcedZoom;
    }

    public void ForceCameraYRotation(float rotation)
    {
        yRotation = rotation;
        if (camFollowObject != null)
        {
            // Keeps the x and z angles and replaces only the yaw.
            camFollowObject.eulerAngles = new Vector3(camFollowObject.eulerAngles.x, yRotation, camFollowObject.eulerAngles.z);
        }
    }

    public void SetForceRoomSelection(string roomId)
    {
        forceRoomSelection = roomId;
    }

    private void MoveFollowObject(Vector3 position)
    {
        if (camFollowObject != null)
        {
            camFollowObject.position = position;
        }
    }
    #endregion

    #region Gestures
    /// <summary>
    /// A tap on a cat shows its cat menu; a tap on a keepsake suitcase opens it.
    /// </summary>
    private void ConfigureTap()
    {
        tapRecognizer = new TKTapRecognizer();
        tapRecognizer.gestureRecognizedEvent += (TKTapRecognizer r) =>
        {
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(tapRecognizer.touchLocation());
            // Hits only the Kitty and FloatCollider layers, and only the nearest collider counts.
            if (!Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer(Utils.LayerMasks.Kitty) | 1 << LayerMask.NameToLayer(Utils.LayerMasks.FloatCollider)))
            {
                return;
            }

            KittyController kitty = hit.collider.GetComponentInParent<KittyController>();
            // Both are looked up on the same hit, so one tap can reach a cat and a suitcase.
            Suitcase suitcase = hit.collider.GetComponentInParent<Suitcase>();
            if (kitty != null && !lockTap && !LockKittyTap)
            {
                // A story moment may swallow the next menu, once.
                if (!IgnoreNextShowCatMenu)
                {
                    kitty.ShowCatMenu();
                }
                // Cleared on every cat tap that passes the locks, whether or not the menu was
                // shown.
                IgnoreNextShowCatMenu = false;
            }
            if (suitcase != null && !LockSuitcaseTouch)
            {
                suitcase.SuitcaseTapped();
            }
        };
        TouchKit.addGestureRecognizer(tapRecognizer);
    }

    /// <summary>
    /// One finger pans the follow object within the node's bounds (not while a cat is dragged);
    /// two fingers zoom and turn the view within the node's limits.
    /// </summary>
    private void LateUpdate()
    {
        Touch[] touches = InputHelper.touches;
        bool gestures = !LockCamera && !PauseGestures && CameraNode != null;
        // One-finger panning starts only on a moving touch and stops when a cat drag is active,
        // lockPan is set or the finger count changes.
        PanningActive = gestures && !lockPan && touches.Length == 1 && DragKitty.ActiveDrag == null
            && (PanningActive || touches[0].phase == TouchPhase.Moved);
        if (PanningActive)
        {
            // panSpeed scales each axis, and the negation makes the view follow the finger; the
            // yRotation turn keeps the direction right after the view is rotated.
            Vector2 delta = Vector2.Scale(touches[0].deltaPosition, CameraNode.panSpeed);
            MoveRoomPlacementCam(Quaternion.Euler(0.0f, yRotation, 0.0f) * new Vector3(-delta.x, 0.0f, -delta.y));
        }

        if (!gestures || touches.Length != 2)
        {
            return;
        }

        // The vector between the fingers on the previous frame; after is the vector between them
        // now.
        Vector2 before = (touches[1].position - touches[1].deltaPosition) - (touches[0].position - touches[0].deltaPosition);
        Vector2 after = touches[1].position - touches[0].position;
        if (!lockPinch)
        {
            // Bringing the fingers closer raises zoom: a finger distance going from 200 to 150
            // with zoomSpeed 0.1 adds 5, then the result is clamped to the node's range.
            zoom = Mathf.Clamp(zoom + (before.magnitude - after.magnitude) * CameraNode.zoomSpeed, CameraNode.zoomMin, CameraNode.zoomMax);
            mainCam.fieldOfView = zoom;
        }
        if (!lockRotate)
        {
            // With initialRotation 45 and rotationLimit 30, the yaw stays between 15 and 75.
            ForceCameraYRotation(Mathf.Clamp(yRotation + Vector2.SignedAngle(before, after) * CameraNode.rotationSpeed,
                CameraNode.initialRotation - CameraNode.rotationLimit, CameraNode.initialRotation + CameraNode.rotationLimit));
        }
    }
    #endregion

    #region Locks
    /// <summary>
    /// Only this method clears the four flags; LockPan, LockTap, LockPinch and LockRotate can only
    /// set them.
    /// </summary>
    public void LockGestures(bool locked)
    {
        lockPan = locked;
        lockTap = locked;
        lockPinch = locked;
        lockRotate = locked;
    }

    public void LockPan()
    {
        lockPan = true;
    }

    public void LockTap()
    {
        lockTap = true;
    }

    public void LockPinch()
    {
        lockPinch = true;
    }

    public void LockRotate()
    {
        lockRotate = true;
    }
    #endregion
}
