/*
 * A non-UI moment that guides the player to the living room's keepsake suitcase. Preparation
 * forces the room camera to Y rotation 0 and zoom 27, highlights the collectable panel's close
 * control, and starts ShakeSuitcaseIE. After 0.3 real seconds that coroutine shakes the suitcase,
 * registers a completion delegate on the collectable info panel and plays a looping tap hand on
 * the keepsake anchor. When the delegate runs, DelayTriggerComplete removes the hand, hides the
 * story reminder and completes. With no suitcase, the moment completes at once.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using TorvaRa;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentKeepsake")]
public class StoryMomentKeepsake : StoryMoment
{
    private TutorialHand tutorialHand;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if(prepared)
            return;

        base.PrepareMoment();

        MasterCamera.Instance.EnterRoomCam(HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier), true);
        MasterCamera.Instance.ForceCameraYRotation(0);
        MasterCamera.Instance.ForceCameraZoom(27);

        PanelManager.Instance.GetPanel<CollectableInfoPanel>().HighlightClose();
        StoryMomentManager.Instance.StartCoroutine(ShakeSuitcaseIE());
    }

    private IEnumerator ShakeSuitcaseIE() {
        yield return new WaitForSecondsRealtime(0.3f);

        RoomManager livingRoomR01 = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);

        if(livingRoomR01.KeepsakeSuitcase != null) {
            livingRoomR01.KeepsakeSuitcase.Shake = true;
            CollectableInfoPanel collectableInfoPanel = PanelManager.Instance.GetPanel<CollectableInfoPanel>();
            collectableInfoPanel.SetCompletionDelegate(delegate() {
                HouseController.Instance.StartCoroutine(DelayTriggerComplete(0.1f));
            });
            tutorialHand = PawManager.Instance.PlayTapHandInWorld(livingRoomR01.KeepsakeAnchor, 0.0f);
            tutorialHand.LoopDelay = 1.5f;
        } else {
            TriggerComplete();
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        // This method and DelayTriggerComplete both null the field after cleanup, so CleanupHand
        // runs at most once per hand.
        if(tutorialHand != null) {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    private IEnumerator DelayTriggerComplete(float delay = 3) {
        SetReminderTick();

        if(tutorialHand != null) {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }

        yield return new WaitForSecondsRealtime(1);
        PanelManager.Instance.GetPanel<QuestPopupPanel>().StoryMomentReminderVisibility(false);
        // With the 0.1 passed in, this wait is 0.1 − 1 = −0.9 seconds and ends at once, so
        // completion comes about one second after the delegate. The default of 3 would give 1 + 2
        // seconds.
        yield return new WaitForSecondsRealtime(delay - 1);
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
