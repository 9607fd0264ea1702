/*
 * Extends the picture moment so that, on first preparation, the camera moves to the living room
 * unless a room camera is already active.
 */
using UnityEngine;

public class StoryMomentPictureInRoom : StoryMomentPicture
{
    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) { return; }
        base.PrepareMoment();

        if(MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
        {
            MasterCamera.Instance.EnterRoomCam(HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier), true);
        }
    }
}
