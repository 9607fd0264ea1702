/*
 * Waits for the player to enter kitty cam on one particular cat. PrepareMoment finds the named
 * room and takes its first non-hero kitty as the target. It switches to that room's camera unless
 * a room view is already active, and after two seconds attaches a floating tutorial popup just
 * below the cat. TriggerMoment completes only when kitty cam shows the target; for any other cat
 * it sends the camera back to the room a frame later. Completion stops the pending popup coroutine
 * and hides the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentEnterKittyCam")]
public class StoryMomentEnterKittyCam : StoryMoment
{
    [SerializeField] private GameObject tutorialPopupPrefab;
    private TutorialFloatingImageSwap popup;

    private RoomManager targetRoom;
    private KittyController targetCat;
    [SerializeField] private string targetRoomName;

    private Coroutine handCoroutine;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) return;
        base.PrepareMoment(false);

        targetRoom = HouseController.Instance.GetRoom(targetRoomName);

        // Takes the first kitty in list order that is not the hero cat; if every kitty is a hero
        // cat, targetCat is not set here.
        foreach (KittyController cc in targetRoom.RoomKitties.KittiesInRoom)
        {
            if (!cc.IsHeroCat)
            {
                targetCat = cc;
                break;
            }
        }

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room) MasterCamera.Instance.EnterRoomCam(targetRoom, false);

        handCoroutine = StoryMomentManager.Instance.StartCoroutine(DelayHand());
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        if (MasterCamera.Instance.CurrentKittyCamKitty == targetCat)
        {
            TriggerComplete();
        }
        else
        {
            StoryMomentManager.Instance.StartCoroutine(DelayReturnToRoomOnWrongCat());
        }
    }

    private IEnumerator DelayReturnToRoomOnWrongCat()
    {
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterRoomCam(targetRoom, false);
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();

        // Stopping the coroutine keeps the popup from appearing after completion when the
        // two-second wait has not yet ended.
        if (handCoroutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(handCoroutine);
            handCoroutine = null;
        }

        if (popup != null) popup.Hide();
    }

    private IEnumerator DelayHand()
    {
        yield return new WaitForSeconds(2f);
        // The popup is parented to the cat's follow target half a unit below it, so it moves with
        // the cat.
        GameObject popupGo = Instantiate(tutorialPopupPrefab, targetCat.KittyFollowTarget.position + new Vector3(0f, -0.5f, 0f), Quaternion.identity, targetCat.KittyFollowTarget);
        popup = popupGo.GetComponent<TutorialFloatingImageSwap>();
    }
}
