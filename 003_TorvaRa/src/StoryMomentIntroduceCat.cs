/*
 * A non-UI moment that focuses on the cat named by catId. It first enters the room camera for that
 * cat's roomNumber when the camera is not already in a room view. It then enters the kitty camera
 * on the cat found in the house. Triggering completes the moment at once.
 */
using UnityEngine;
using TorvaRa;

[CreateAssetMenu(fileName = "New Moment Introduce Cat.asset", menuName = "KittyKeeper/StoryMoments/MomentIntroduceCat")]
public class StoryMomentIntroduceCat : StoryMoment
{
    [SerializeField]
    private string catId;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if(prepared)
            return;

        base.PrepareMoment();

        KittyItem kittyItem = KittyManager.Instance.GetKittyItem(catId);

        // The room camera is switched only from a non-room view; an existing room view is kept
        // even if it shows another room.
        if(MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room) {
            MasterCamera.Instance.EnterRoomCam(HouseController.Instance.GetRoom(kittyItem.Attributes.roomNumber), true);
        }

        GameObject targetCat = HouseController.Instance.FindCatInRooms(catId);
        MasterCamera.Instance.EnterKittyCam(targetCat.transform.GetComponent<KittyController>(), false, false);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
