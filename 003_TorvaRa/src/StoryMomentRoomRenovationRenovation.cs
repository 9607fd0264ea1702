/*
 * Walks the player through starting a room renovation, and completes when the terraced garden room
 * reports it is renovated. PrepareMoment hooks HouseController's onRoomRenovated and
 * RenovatePanel's RenoStartedDelegate, aims the camera at the room, and pulses its renovate image
 * and buy hand. Starting the renovation runs RenovationStartedIE, which shows a dialogue and then
 * pulses the rush control. After a restart, PrepareMoment reads saved renovation state to resume
 * at the matching point. TriggerComplete unhooks both events and triggers RR8_ZoomToRoom.
 */
using UnityEngine;
using System.Collections;
using System;
using TorvaRa;
using TorvaRa.Quests;

[CreateAssetMenu(fileName = "StoryMomentRoomRenovationRenovation.asset", menuName = "KittyKeeper/StoryMoments/MomentRoomRenovationRenovation")]
public class StoryMomentRoomRenovationRenovation : StoryMoment
{
  [Header("Room")]
  [SerializeField]
  private string roomID;
  [Header("Dialogue")]
  [SerializeField]
  private DialoguePanel.DialogueCharacters dialogueCharacter;
  [SerializeField]
  private DialogueComponent[] dialogueRenovationStarted;
  private RoomManager room;
  private DialoguePanel dialoguePanel;

  /// <summary>
  /// Looks the room up by roomID and caches it, and queries it again whenever the cache is null.
  /// </summary>
  public RoomManager Room
  {
    get
    {
      if (this.room == null)
        this.room = HouseController.Instance.GetRoom(this.roomID);
      return this.room;
    }
  }

  private DialoguePanel DialoguePanelRef
  {
    get
    {
      if (this.dialoguePanel == null)
        this.dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
      return this.dialoguePanel;
    }
  }

  public override bool IsUIMoment()
  {
    return false;
  }

  public override void PrepareMoment(bool firstMomentAfterRestart = false)
  {
    if (this.prepared)
      return;
    base.PrepareMoment(false);
    if (string.IsNullOrEmpty(this.roomID))
      this.roomID = HouseController.Instance.TerracedGardenFY02Identifier;
    HouseController.Instance.onRoomRenovated -= new HouseController.RoomRenovatedDelegate(this.OnRoomRenovated);
    HouseController.Instance.onRoomRenovated += new HouseController.RoomRenovatedDelegate(this.OnRoomRenovated);
    this.SetReminderText(this.GetReminderText(0));
    this.SetReminderTick(false);
    if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Pan)
      MasterCamera.Instance.ReturnToPan(false);
    // Restart recovery. With the RoomRenovated trigger and the room already renovated, the
    // renovate quest in the quick quest slot is force-completed and the moment is triggered. With
    // that trigger, an unlocked room and a recorded start time (not MinValue), only the started
    // sequence replays. With the RoomRenovateStarted trigger and a recorded start time, the moment
    // is triggered.
    if (firstMomentAfterRestart)
    {
      if (this.momentTrigger == StoryMomentManager.MomentTriggers.RoomRenovated && HouseController.Instance.IsRoomRenovated(this.roomID))
      {
        IQuest quest = BetterSingleton<KittyQuestManager>.Instance.Quests.GetQuest(KittyQuestManager.QUICK_QUEST_SLOT);
        if (quest != null)
        {
          KittyQuest kittyQuest = quest as KittyQuest;
          // Only a RenovateRoomQuest in that slot is force-completed; any other quest is left
          // alone.
          if (kittyQuest is RenovateRoomQuestFactory.RenovateRoomQuest)
            (kittyQuest as RenovateRoomQuestFactory.RenovateRoomQuest).ForceComplete();
        }
        this.TriggerMoment();
      }
      else if (this.momentTrigger == StoryMomentManager.MomentTriggers.RoomRenovated && !HouseController.Instance.IsRoomLocked(this.roomID) && HouseController.Instance.GetRenovationStartTime(this.roomID) != DateTime.MinValue)
        this.RenovationStarted();
      if (this.momentTrigger == StoryMomentManager.MomentTriggers.RoomRenovateStarted && HouseController.Instance.GetRenovationStartTime(this.roomID) != DateTime.MinValue)
        this.TriggerMoment();
    }
    MasterCamera.Instance.SetPassiveCamPosition(this.Room.RoomCameraNode.cameraPosition.position, false);
    this.Room.RenovateInfo.PulseMainImage(true);
    PanelManager.Instance.GetPanel<RenovatePanel>().ShowBuyHand();
    PanelManager.Instance.GetPanel<RenovatePanel>().RenoStartedDelegate += new RenovatePanel.RenovationStartedDelegate(this.RenovationStarted);
  }

  private void OnRoomRenovated(string roomID)
  {
    // Completes only for the terraced garden identifier, whatever roomID holds.
    if (!(roomID == HouseController.Instance.TerracedGardenFY02Identifier))
      return;
    this.TriggerComplete();
  }

  private void RenovationStarted()
  {
    StoryMomentManager.Instance.StartCoroutine(this.RenovationStartedIE());
  }

  /// <summary>
  /// Ticks the reminder, waits delay seconds of scaled time, shows the started dialogue if it has
  /// entries, waits again, then pulses the rush control and resets the reminder text. With the 0.5
  /// default, the rush pulse starts about 1 second after the call.
  /// </summary>
  private IEnumerator RenovationStartedIE(float delay = 0.5f)
  {
    this.SetReminderTick(true);
    yield return new WaitForSeconds(delay);
    if (this.dialogueRenovationStarted != null && this.dialogueRenovationStarted.Length > 0)
      this.DialoguePanelRef.ShowDialogue(this.dialogueCharacter, this.dialogueRenovationStarted, null, true);
    yield return new WaitForSeconds(delay);
    this.Room.RenovateInfo.PulseRush(true);
    this.SetReminderText(this.GetReminderText(0));
  }

  public override void TriggerMoment()
  {
    base.TriggerMoment();
  }

  protected override void TriggerComplete()
  {
    HouseController.Instance.onRoomRenovated -= new HouseController.RoomRenovatedDelegate(this.OnRoomRenovated);
    StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
    base.TriggerComplete();
    PanelManager.Instance.GetPanel<RenovatePanel>().RenoStartedDelegate -= new RenovatePanel.RenovationStartedDelegate(this.RenovationStarted);
    StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.RR8_ZoomToRoom, true);
  }

  public override void SetReminder()
  {
  }
}
