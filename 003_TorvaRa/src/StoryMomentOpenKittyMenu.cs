/*
 * Teaches opening a kitty's menu. Preparing moves the camera onto the first non-hero cat in the
 * target room, locks the player in kitty cam and, after half a second, spawns a floating popup on
 * that cat. Triggering completes only when kitty cam is on that cat; otherwise the camera returns
 * to the room and the moment stays open. Completion stops a pending spawn, unlocks the camera and
 * hides the popup.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentOpenKittyMenu")]
public class StoryMomentOpenKittyMenu : StoryMoment {
    [SerializeField]
    private GameObject tutorialPopupPrefab;
    private TutorialFloatingImageSwap popup;
    private RoomManager targetRoom;
    private KittyController targetCat;
    private Coroutine handCoroutine;
    [SerializeField]
    private string targetRoomName;

    public override bool IsUIMoment() { return false; }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) { return; }
        base.PrepareMoment();

        targetRoom = HouseController.Instance.GetRoom(targetRoomName);
        foreach (KittyController kitty in targetRoom.RoomKitties.KittiesInRoom) {
            if (!kitty.IsHeroCat) {
                targetCat = kitty;
                break;
            }
        }
        if(MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Kitty)
        {
             MasterCamera.Instance.EnterKittyCam(targetCat, false, false);
        }
        MasterCamera.Instance.LockPlayerInKitty = true;
      
        handCoroutine = StoryMomentManager.Instance.StartCoroutine(DelayHand());
    }

    public override void TriggerMoment() {
        base.TriggerMoment();
        if(MasterCamera.Instance.CurrentKittyCamKitty == targetCat)
        {
            TriggerComplete();
        }
        else
        {
            // do other cat menu for a sec
            StoryMomentManager.Instance.StartCoroutine(DelayReturnToRoomOnWrongCat());
        }
    }

    /// <summary>
    /// Waits only until the end of the current frame before switching back to the room camera.
    /// </summary>
    IEnumerator DelayReturnToRoomOnWrongCat()
    {
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterRoomCam(targetRoom, false);
    }

    protected override void TriggerComplete() {
        base.TriggerComplete();

        // If the coroutine is stopped before it fires, no popup is spawned; if it has already run,
        // the popup is hidden below.
        if (handCoroutine != null) {
            StoryMomentManager.Instance.StopCoroutine(handCoroutine);
            handCoroutine = null;
        }

        MasterCamera.Instance.LockPlayerInKitty = false;

        if (popup != null) {
            popup.Hide();
        }
    }

    private System.Collections.IEnumerator DelayHand() {
        yield return new WaitForSeconds(0.5f);
        // The popup is parented to the cat's follow target, 0.2 units below it, so it moves with
        // the cat.
        GameObject popupGo = Instantiate(tutorialPopupPrefab, targetCat.KittyFollowTarget.position + new Vector3(0, -0.2f, 0), Quaternion.identity, targetCat.KittyFollowTarget);
        popup = popupGo.GetComponent<TutorialFloatingImageSwap>();
    }
}
