/*
 * Guides the player to tap one room. It returns the camera to the pan view, then a frame later
 * forces room selection to the configured room, frames the camera on it and loops a tap hand above
 * it. On trigger it either completes at once or, with a positive delay, removes the hand, calls
 * SetTick, optionally unlocks the shop button and gestures, and completes after the delay once no
 * item is being placed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentZoomToRoom")]
public class StoryMomentEnterRoom : StoryMoment
{
    [SerializeField] private string roomId;
    /// <summary>
    /// Seconds of real time to wait before completing; zero or less completes immediately on
    /// trigger.
    /// </summary>
    [SerializeField] private float delayComplete;
    [SerializeField] private bool unlockFurnitureDuringDelay;

    private TutorialHand tutorialHand;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) return;
        base.PrepareMoment(false);

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Pan) MasterCamera.Instance.ReturnToPan(false);

        StoryMomentManager.Instance.StartCoroutine(MoveCameraToRoom());
    }

    private IEnumerator MoveCameraToRoom()
    {
        yield return new WaitForEndOfFrame();

        RoomManager room = HouseController.Instance.GetRoom(roomId);
        if (room != null)
        {
            MasterCamera.Instance.SetForceRoomSelection(roomId);
            MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position, false);
            // The hand is placed 3 units above the centre of the room's bounds.
            tutorialHand = PawManager.Instance.PlayTapHandInWorld(room.GetBounds().center + new Vector3(0f, 3f, 0f), 0f, 5f);
            tutorialHand.LoopDelay = 1.5f;
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        if (delayComplete > 0f)
        {
            StoryMomentManager.Instance.StartCoroutine(DelayedComplete());
        }
        else
        {
            TriggerComplete();
        }
    }

    private IEnumerator DelayedComplete()
    {
        KillHand();
        SetTick();

        if (unlockFurnitureDuringDelay)
        {
            HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
            List<HUDPanel.Buttons> shopButton = new List<HUDPanel.Buttons>();
            shopButton.Add(HUDPanel.Buttons.Shop);
            hudPanel.UnlockButtons(shopButton);
            UnlockAllGestures();
        }

        yield return new WaitForSecondsRealtime(delayComplete);
        // Completion also waits for placement mode to end, so a player still placing furniture
        // unlocked during the delay is not cut off.
        while (ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None)
        {
            yield return null;
        }
        TriggerComplete();
    }

    private void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    protected override void TriggerComplete()
    {
        KillHand();
        // Stops every coroutine running on the shared manager, including a pending
        // DelayedComplete, not only this moment's.
        StoryMomentManager.Instance.StopAllCoroutines();
        base.TriggerComplete();
    }
}
