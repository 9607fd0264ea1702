/*
 * Runs a tutorial step about renovating the room named by roomID, built on the dialogue story
 * moment. PrepareMoment focuses the pan camera on the room, pulses its renovate image, shows the
 * buy hand on the renovate panel and subscribes RenovationStarted to that panel's start delegate.
 * When resumed after a restart, it also checks the saved renovation state, so a room that is
 * already renovated or already started can trigger the moment or replay the started step at once.
 * TriggerComplete stops the rush pulse and removes the delegate subscription.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment First Renovation.asset", menuName = "KittyKeeper/StoryMoments/StoryMomentRenovation")]
public class StoryMomentRenovation : StoryMomentDialogue
{
    /// <summary>
    /// Key used for every HouseController lookup: the room itself, its lock state, whether it is
    /// renovated and its renovation start time.
    /// </summary>
    [SerializeField]
    string roomID;

    [SerializeField]
    DialogueComponent[] dialogueRenovationStarted;

    /// <summary>
    /// Cached room, filled on first access through Room; a null lookup is not cached, so it is
    /// retried on the next access.
    /// </summary>
    RoomManager room;
    public RoomManager Room
    {
        get
        {
            if (room == null)
            {
                room = HouseController.Instance.GetRoom(roomID);
            }
            return room;
        }
    }

    public override void SetReminder() { }

    public override void SetTick()
    { }

    /// <summary>
    /// The base is called with its default argument, so the restart flag only changes the checks
    /// made here.
    /// </summary>
    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        // Guard against a second prepare, which would subscribe RenovationStarted to
        // RenoStartedDelegate twice.
        if (prepared)
            return;

        base.PrepareMoment();

        SetReminderText(GetReminderText(0));
        SetReminderTick(false);

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Pan)
            MasterCamera.Instance.ReturnToPan(false);

        if (firstMomentAfterRestart)
        {
            // Renovation finished while the game was closed: if the quick-quest slot holds a
            // renovate-room quest it is force-completed, then the moment fires straight away.
            if (momentTrigger == StoryMomentManager.MomentTriggers.RoomRenovated && HouseController.Instance.IsRoomRenovated(roomID))
            {
                KittyQuest quest =  BetterSingleton<KittyQuestManager>.Instance.Quests.GetQuest(KittyQuestManager.QUICK_QUEST_SLOT) as KittyQuest;

                if (quest is RenovateRoomQuestFactory.RenovateRoomQuest)
                    (quest as RenovateRoomQuestFactory.RenovateRoomQuest).ForceComplete();

                TriggerMoment();
            }
            else if (momentTrigger == StoryMomentManager.MomentTriggers.RoomRenovated && !HouseController.Instance.IsRoomLocked(roomID) && HouseController.Instance.GetRenovationStartTime(roomID) != System.DateTime.MinValue)
            {
                RenovationStarted();
            }

            // For a RoomRenovateStarted trigger, any recorded start time is enough to fire the
            // moment.
            if (momentTrigger == StoryMomentManager.MomentTriggers.RoomRenovateStarted && HouseController.Instance.GetRenovationStartTime(roomID) != System.DateTime.MinValue)
            {
                TriggerMoment();
            }
        }

        MasterCamera.Instance.SetPassiveCamPosition(Room.RoomCameraNode.cameraPosition.position, false);

        Room.RenovateInfo.PulseMainImage(true);

        Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>().ShowBuyHand();
        // Removed again in TriggerComplete; the prepared guard keeps this to one subscription.
        Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>().RenoStartedDelegate += RenovationStarted;
    }

    private void RenovationStarted()
    {
        // Started on StoryMomentManager's instance, which runs the coroutine.
        StoryMomentManager.Instance.StartCoroutine(RenovationStartedIE());
    }

    IEnumerator RenovationStartedIE()
    {
        SetReminderTick(true);

        // Ticks the reminder now, shows the dialogue after 0.5 s and pulses the rush control after
        // another 0.5 s, 1 s in total.
        yield return new WaitForSeconds(0.5f);

        // A null or empty dialogue array skips the dialogue but keeps both delays.
        if (dialogueRenovationStarted != null && dialogueRenovationStarted.Length>0)
        {
            Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueRenovationStarted, null);
        }

        yield return new WaitForSeconds(0.5f);

        Room.RenovateInfo.PulseRush(true);
        SetReminderText(GetReminderText(0));
    }

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        // Completes here only when the dialogue panel is active at trigger time; otherwise this
        // method leaves the moment open.
        if (Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().gameObject.activeSelf)
            TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        // The tick is set and the rush pulse stopped before the base completion; the panel
        // delegate is removed afterwards.
        SetReminderTick(true);

        Room.RenovateInfo.PulseRush(false);
        
        base.TriggerComplete();

        Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>().RenoStartedDelegate -= RenovationStarted;
    }
}
