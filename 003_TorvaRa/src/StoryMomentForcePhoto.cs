/*
 * Walks the player through photographing a cat. PrepareMoment shows the HUD camera button, locks
 * the quest details, moves the camera toward the room holding the configured cat and makes that
 * cat the target of a world tap hand. It also arms the photo panel to lock on its next show and
 * subscribes to panel and camera-type events. OnCameraNodeChange swaps the hand: in kitty cam on
 * the right cat it locks camera movement and points at the HUD camera button; in any other view it
 * points at the cat. Opening the photo panel moves the hand to that panel's camera button.
 * Completion removes the hand, lifts the room and kitty locks and unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New Moment Force Photo.asset", menuName = "KittyKeeper/StoryMoments/MomentForcePhoto")]
public class StoryMomentForcePhoto : StoryMoment
{
    [Header("Extras")]
    [SerializeField] private string catId;

    private Transform worldTapTarget;
    private TutorialHand tutorialHand;

    /// <summary>
    /// Last camera type handled; it starts as Placement, so the immediate call in PrepareMoment
    /// acts unless the camera is already in placement.
    /// </summary>
    private CameraNode.CameraNodeTypes prevCam = CameraNode.CameraNodeTypes.Placement;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) return;
        base.PrepareMoment(false);

        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        hudPanel.ShowCameraButton(true);

        QuestPopupPanel questPopup = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>();
        questPopup.LockDetails(); 

        if (!string.IsNullOrEmpty(catId))
        {
            RoomManager rm = HouseController.Instance.FindRoomWithCat(catId);
            if (rm != null)
            {
                // From kitty cam it returns to the current room instead of entering the cat's
                // room; only the other branch locks the player in the room.
                if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty)
                {
                    MasterCamera.Instance.ReturnToRoom(false);
                }
                else
                {
                    MasterCamera.Instance.EnterRoomCam(rm, false);

                    MasterCamera.Instance.LockPlayerInRoom = true;
                    MasterCamera.Instance.LockKittyTap = false;
                }
            }

            if (string.IsNullOrEmpty(catId))
            {
                worldTapTarget = rm.RoomKitties.KittiesInRoom[0].transform;
            }
            else
            {
                var cat = HouseController.Instance.FindCatInRooms(catId);
                worldTapTarget = cat != null ? cat.transform : null;
            }
        }

        TakePhotoPanel takePhotoPanel = Singleton<PanelManager>.Instance.GetPanel<TakePhotoPanel>();
        takePhotoPanel.SetLockOnNextShow();

        Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;

        MasterCamera.onCameraNodeTypeChanged += OnCameraNodeChange;
        // Called once directly so the hand matches the view the camera is already in.
        OnCameraNodeChange(MasterCamera.Instance.CurrentCamType);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        MasterCamera.onCameraNodeTypeChanged -= OnCameraNodeChange;

        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        KillHand();

        MasterCamera.Instance.LockPlayerInKitty = false;
        MasterCamera.Instance.LockPlayerInRoom = false;

        MasterCamera.onCameraNodeTypeChanged -= OnCameraNodeChange;
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

        base.TriggerComplete();
    }

    private IEnumerator HideCatMenuIE()
    {
        yield return new WaitForEndOfFrame();
        if (MasterCamera.Instance.CurrentKittyCamKitty != null) MasterCamera.Instance.CurrentKittyCamKitty.HideCatMenu();
    }

    private void OnCameraNodeChange(CameraNode.CameraNodeTypes camType)
    {
        // Repeated events for the same camera type are ignored, so the hand is not restarted.
        if (camType != prevCam)
        {
            if (camType == CameraNode.CameraNodeTypes.Kitty)
            {
                if (MasterCamera.Instance.CurrentKittyCamKitty != null)
                {
                    // An empty catId accepts any kitty.
                    if (string.IsNullOrEmpty(catId) || MasterCamera.Instance.CurrentKittyCamKitty.Attributes.catId == catId)
                    {
                        KillHand();

                        MasterCamera.Instance.LockGestures(true);

                        MasterCamera.Instance.LockKittyTap = true;
                        MasterCamera.Instance.LockPlayerInRoom = true;
                        MasterCamera.Instance.LockPlayerInKitty = true;
                        // Of these locks, TriggerComplete clears only LockPlayerInKitty and
                        // LockPlayerInRoom.
                        MasterCamera.Instance.LockKittyDrag = true;

                        StoryMomentManager.Instance.StartCoroutine(HideCatMenuIE());

                        tutorialHand = PawManager.Instance.PlayTapHandOnUI(Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().CameraButton.transform as RectTransform, 0.3f, 1f);
                        tutorialHand.LoopDelay = 1.5f;
                    }
                }
            }
            else
            {
                KillHand();

                // If no cat was found for catId, no world hand is shown.
                if (worldTapTarget != null)
                {
                    tutorialHand = PawManager.Instance.PlayTapHandInWorld(worldTapTarget, 0f, 1f);
                    tutorialHand.LoopDelay = 1.5f;
                }
            }

            prevCam = camType;
        }
    }

    private void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    private void OnPanelShown(Panel panel)
    {
        if (panel is TakePhotoPanel)
        {
            KillHand();

            tutorialHand = PawManager.Instance.PlayTapHandOnUI((panel as TakePhotoPanel).CameraButton.transform as RectTransform, 0.3f, 1f);
            tutorialHand.LoopDelay = 1.5f;
        }
    }

    private void OnPanelHidden(Panel panel)
    {
        if (panel is TakePhotoPanel)
        {
            KillHand();

            // Unsubscribes after the first hide; the later removal in TriggerComplete is harmless
            // for a handler that is no longer subscribed.
            Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        }
    }
}
