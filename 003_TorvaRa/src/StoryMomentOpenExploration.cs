/*
 * Forces the exploration option for the first non-hero cat in a named room. Preparing puts the
 * camera on that cat, makes sure its menu exists, forces exploration and locks the player in kitty
 * cam until the moment completes.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentOpenKittyExploration")]
public class StoryMomentOpenExploration : StoryMoment
{
    private RoomManager targetRoom;
    private KittyController targetCat;
    [SerializeField] private string roomName;

    public override bool IsUIMoment() { return false; }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) { return; }
        base.PrepareMoment();

        targetRoom = HouseController.Instance.GetRoom(roomName);
        foreach (KittyController kitty in targetRoom.RoomKitties.KittiesInRoom) {
            if(!kitty.IsHeroCat) {
                targetCat = kitty;
                break;
            }
        }

        // After a restart, kitty cam is entered again even when the camera type already reads
        // Kitty.
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Kitty || firstMomentAfterRestart)
        {
            MasterCamera.Instance.EnterKittyCam(targetCat.GetComponentInChildren<KittyController>(), false, false);
            targetCat.ShowCatMenu();
        }

        // Covers the case where the camera was already in kitty cam and the cat's menu was never
        // opened.
        if (targetCat.CatMenuPopup == null) {
            targetCat.ShowCatMenu();
        }

        targetCat.CatMenuPopup.ForceExploration(true);
        MasterCamera.Instance.LockPlayerInKitty = true;
    }

    public override void TriggerMoment() {
        base.TriggerMoment();
        TriggerComplete();
    }

    protected override void TriggerComplete() {
        base.TriggerComplete();
        MasterCamera.Instance.LockPlayerInKitty = false;
    }
}
