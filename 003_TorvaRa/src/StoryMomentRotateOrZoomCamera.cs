/*
 * Shows a floating tutorial popup in the living room and completes once the player's camera action
 * triggers the moment. PrepareMoment switches to the room camera if needed and spawns the popup as
 * a child of the room, 2 units along x from the centre of the room's bounds. TriggerMoment hides
 * the popup and completes after half a second of real time.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/RotateOrZoomCamera")]
public class StoryMomentRotateOrZoomCamera : StoryMoment
{
    [SerializeField]
    GameObject tutorialPopupPrefab;

    private TutorialFloatingImageSwap popup;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment();

        RoomManager room = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
            MasterCamera.Instance.EnterRoomCam(room);

        GameObject popupObject = Instantiate(tutorialPopupPrefab, room.GetBounds().center + new Vector3(2, 0, 0), Quaternion.identity, room.transform);
        popup = popupObject.GetComponent<TutorialFloatingImageSwap>();
    }

    public override void TriggerMoment()
    {
        // popup is assigned only in PrepareMoment, so this relies on PrepareMoment having run
        // first.
        popup.Hide();

        base.TriggerMoment();

        StoryMomentManager.Instance.StartCoroutine(WaitForHideThenComplete());
    }

    IEnumerator WaitForHideThenComplete()
    {
        // Completion is delayed 0.5 s of real time after Hide is called.
        yield return new WaitForSecondsRealtime(0.5f);

        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
