/*
 * Puts one kitty into a dedicated room and frames it with that room's camera. ConfigureRoom must
 * run first: it stores the kitty, marks it owned and unplaced, adds it to the player's collection,
 * and then spawns it through HouseController. The spawned cat is parented to the room, snapped
 * onto the room's navmesh, and celebrated with confetti. The room camera then follows the cat's
 * CameraNode at a fixed offset, repositioned every frame in Update. ClearRoom reverses the spawn
 * by leaving the room, destroying the cat and hiding the confetti.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
 
public class NewCatRoom : MonoBehaviour {
    [SerializeField] RoomManager newCatRoomManager;
    [SerializeField] List<Transform> spawnPoints;
    [SerializeField] ParticleSystem confetti;
    [SerializeField] Camera newCatCamera;
 
    Vector3 NewCatCameraInitPos = new Vector3(-155.0f, 1.08f, -1.41f);
    Vector3 NewCatCameraInitRotation = new Vector3(170f, 0f, 180f);
    /// <summary>
    /// Added to the node's world position in SetCamNode and Update; for example, a node at (2, 0,
    /// 3) puts the camera at (2, 0.5, 4.5).
    /// </summary>
    private Vector3 offset = new Vector3(0.0f, 0.5f, 1.5f);
 
    CustomKittyAttributes kitty;
    KittyController kittyController;
    CameraNode node;
 
    public Camera RoomCamera {
        get { return newCatCamera; }
    }
 
    /// <summary>
    /// The collection add happens before the spawn. With focusCamera set, the master camera also
    /// switches to this room and then to the kitty.
    /// </summary>
    public void ConfigureRoom(CustomKittyAttributes kitty, bool focusCamera = false)
    {
        this.kitty = kitty;
        AddKittyToCollection();
        AddCatToRoom(focusCamera);
    }

    /// <summary>
    /// Resets placement so the cat counts as owned but sits in no room; a null kitty skips
    /// everything.
    /// </summary>
    private void AddKittyToCollection() {
        if (kitty == null)
            return;

        kitty.owned = true;
        kitty.placed = false;
        kitty.roomNumber = string.Empty;

        // Use "silent" add here to avoid double-saving and giving false impression that extra achievements had been made
        BetterSingleton<PlayerKitties>.Instance.AddToCatCollection(kitty);
    }

    public void ClearRoom()
    {
        RemoveCatFromRoom();
    }

    public RoomManager Room { get { return newCatRoomManager; } }

    void AddCatToRoom(bool focusCamera = false) {
        if (kitty == null) {
            return;
        }
 
        // If the load fails, or the object has no KittyController, the method stops before
        // touching the room, confetti or camera.
        GameObject loadedKitty = HouseController.Instance.LoadKitty(kitty, newCatRoomManager, true, false);
        if (loadedKitty == null) {
            return;
        }
 
        kittyController = loadedKitty.GetComponent<KittyController>();
        if (kittyController == null) {
            return;
        }
 
        kittyController.Room = newCatRoomManager;
        newCatRoomManager.RoomKitties.EnterRoom(kittyController);
 
        kittyController.transform.position = newCatRoomManager.GetBounds().center;
 
        // worldPositionStays is true, so parenting keeps the bounds-centre position set just
        // above.
        kittyController.transform.SetParent (newCatRoomManager.transform, true);
        kittyController.NavMeshAgent.areaMask = newCatRoomManager.NavMeshMask;
        // The agent stays disabled while the transform is moved by hand, and is re-enabled only
        // after the final position is chosen.
        kittyController.NavMeshAgent.enabled = false;
        Vector3 finalPos = kittyController.transform.position;
        NavMeshHit navHit;
        // Searches within 1 unit of the bounds centre, limited to the room's navmesh areas; with
        // no hit, the cat stays at the centre.
        if (NavMesh.SamplePosition(finalPos, out navHit, 1f, kittyController.NavMeshAgent.areaMask)) {
            finalPos = navHit.position;
        }
        else {
            finalPos = newCatRoomManager.GetBounds().center;
        }
        kittyController.transform.position = finalPos;
        kittyController.NavMeshAgent.enabled = true;

        ShowConfetti();
        if (focusCamera) {
            MasterCamera.Instance.IgnoreNextShowCatMenu = true;
            MasterCamera.Instance.EnterRoomCam(Room, true);
            MasterCamera.Instance.EnterKittyCam(kittyController, true, true);
        }

        // Runs whether or not focusCamera was set, so the room camera always targets the new cat.
        SetCamNode(kittyController.GetComponentInChildren<CameraNode>());
    }

    /// <summary>
    /// Skips the navmesh sampling that the spawn does, idles the cat and turns it toward the room
    /// camera.
    /// </summary>
    public void ResetKittyPosition() {
        if (kittyController == null)
            return;

        kittyController.transform.position = newCatRoomManager.GetBounds().center;
        kittyController.ForceIdle();

        kittyController.transform.LookAt (newCatCamera.transform);
    }
 
    void RemoveCatFromRoom() {
        if (kittyController == null)
            return;
 
        // Uses the Room that AddCatToRoom assigned to the controller.
        kittyController.Room.RoomKitties.LeaveRoom(kittyController);
 
        Destroy(kittyController.gameObject);
        kittyController = null;
 
        ShowConfetti(false);
    }
 
    void ShowConfetti(bool show = true) {
        if (confetti != null) {
            confetti.gameObject.SetActive(show);
        }
    }
 
    public KittyController GetCat() {
        return kittyController;
    }
 
    /// <summary>
    /// The node is stored even when it lacks a KittyController, so Update still follows it; the
    /// camera's zoom and angle are set only when the node's object has one.
    /// </summary>
    void SetCamNode(CameraNode node) {
        this.node = node;
        if (node == null)
            return;
 
        KittyController kittyInfo = node.GetComponent<KittyController>();
        if (kittyInfo == null)
            return;
 
        newCatCamera.transform.position = node.transform.position + offset;
        newCatCamera.fieldOfView = node.initialZoom;
        newCatCamera.transform.localEulerAngles = new Vector3(node.cameraAngle, 180f, 0);  //this is setting angle to be of the raw image camera to show the "head front" of the cat and not the back
    }
 
    /// <summary>
    /// Keeps the camera trailing the node only while the camera is active in the hierarchy.
    /// </summary>
    void Update () {
        if (newCatCamera != null && newCatCamera.gameObject.activeInHierarchy && node != null) {
            newCatCamera.transform.position = node.transform.position + offset;
        }
    }
}
