/*
 * Moves the camera to a chosen room, forces that room's selection and shows a tap hand over it.
 * When the camera reports a zoom into a room, the moment completes. It does so either at once, or
 * after delayComplete realtime seconds and a wait for item placement to go idle; during the delay
 * it can unlock the shop button and gestures. Completion detaches the static zoom delegate,
 * removes the hand, stops the manager's coroutines and triggers the buy-furniture moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using KittyKeeper;
using UnityEngine.Serialization;

[CreateAssetMenu (fileName = "StoryMomentRoomRenovationZoomToRoom.asset", menuName = "KittyKeeper/StoryMoments/MomentRoomRenovationZoomToRoom")]
public class StoryMomentRoomRenovationZoomToRoom : StoryMoment
{
	[SerializeField] string roomId;
	[SerializeField] float delayComplete;
	[SerializeField] bool unlockFurnitureDuringDelay;
	TutorialHand tutorialHand;

	public override bool IsUIMoment ()
	{
		return false;
	}

	public override void PrepareMoment (bool firstMomentAfterRestart = false)
	{
		if (prepared)
			return;

		base.PrepareMoment ();

		if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Pan)
			MasterCamera.Instance.ReturnToPan (false);

		StoryMomentManager.Instance.StartCoroutine (MoveCameraToRoom());

		MasterCamera.zoomedToRoomDelegate -= ZoomToRoom;
		MasterCamera.zoomedToRoomDelegate += ZoomToRoom;
	}

	void ZoomToRoom ()
	{
		if (delayComplete > 0)
			StoryMomentManager.Instance.StartCoroutine (DelayedComplete ());
		else
			TriggerComplete ();
	}

	IEnumerator MoveCameraToRoom()
	{
		// Waits for the end of the frame before looking up the room; a missing room leaves no hand
		// and no forced selection.
		yield return new WaitForEndOfFrame();

		RoomManager room = HouseController.Instance.GetRoom(roomId);
		if (room != null)
		{
			MasterCamera.Instance.SetForceRoomSelection(roomId);
			MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position, false);
			// The hand sits 3 units above the centre of the room bounds.
			tutorialHand = PawManager.Instance.PlayTapHandInWorld (room.GetBounds ().center + new Vector3 (0, 3, 0), 0, 5, false);
			tutorialHand.LoopDelay = 1.5f;
		}
	}

	IEnumerator DelayedComplete ()
	{
		KillHand ();
		SetTick ();

		if (unlockFurnitureDuringDelay)
		{
			HUDPanelRef.UnlockButtons (new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Shop });
			UnlockAllGestures ();
		}

		yield return new WaitForSecondsRealtime (delayComplete);

		while (ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None)
		{
			yield return null;
		}

		TriggerComplete ();
	}

	void KillHand ()
	{
		if (tutorialHand != null)
		{
			PawManager.Instance.CleanupHand (tutorialHand);
			tutorialHand = null;
		}
	}

	public override void TriggerMoment ()
	{
		base.TriggerMoment ();
	}

	protected override void TriggerComplete ()
	{
		MasterCamera.zoomedToRoomDelegate -= ZoomToRoom;
		KillHand ();
		// StopAllCoroutines stops every coroutine on the shared manager, not only DelayedComplete.
		StoryMomentManager.Instance.StopAllCoroutines ();

		StoryMomentManager.Instance.CompleteMomentOnCurrentGroup (this);
		base.TriggerComplete ();

		StoryMomentManager.Instance.TriggerMomentOnCurrentGroup (StoryMomentManager.MomentTriggers.RR9_BuyFurniture);
	}
}
