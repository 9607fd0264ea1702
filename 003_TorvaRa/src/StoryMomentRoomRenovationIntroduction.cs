/*
 * Opens the room-renovation tutorial. It points the passive camera at the target room, tops up the
 * player's coins so the renovation is affordable, and after a short real-time delay shows a
 * dialogue. Closing the dialogue completes the moment and triggers RR2_TryUnlockRoom.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "StoryMomentRoomRenovationIntroduction.asset", menuName = "KittyKeeper/StoryMoments/MomentRoomRenovationIntroduction")]
public class StoryMomentRoomRenovationIntroduction : StoryMoment
{
  [SerializeField]
  [Header("Room")]
  private string roomId;
  [SerializeField]
  [Header("Dialogue")]
  private DialoguePanel.DialogueCharacters dialogueCharacter;
  [SerializeField]
  private DialogueComponent dialogue;
  /// <summary>
  /// Seconds to wait before the dialogue, measured in unscaled time.
  /// </summary>
  [Tooltip("float value")]
  [SerializeField]
  private float introductionDelay = 0.5f;
  /// <summary>
  /// Coins granted on top of the renovation cost when a top-up is needed.
  /// </summary>
  [SerializeField]
  private int additionalCoinGift = 5000;

  private DialoguePanel DialoguePanelRef
  {
    get
    {
      return PanelManager.Instance.GetPanel<DialoguePanel>();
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
    if (string.IsNullOrEmpty(this.roomId))
      this.roomId = HouseController.Instance.TerracedGardenFY02Identifier;
    MasterCamera.Instance.ReturnToPan(false);
    RoomManager room = HouseController.Instance.GetRoom(this.roomId);
    // A missing room leaves the camera as it is, and TryCoinGiftToUnlockRoom also returns without
    // a gift.
    if (room != null)
      MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position, false);
    this.TryCoinGiftToUnlockRoom(room);
    StoryMomentManager.Instance.StartCoroutine(this.Introduction(this.introductionDelay));
  }

  /// <summary>
  /// Does nothing when the player has more coins than the cost; otherwise it adds enough to reach
  /// the cost plus additionalCoinGift. For example, 1200 coins against a cost of 3000 adds 1800 +
  /// 5000 = 6800, leaving 8000. When coins equal the cost, the player still receives the full
  /// additional gift.
  /// </summary>
  private void TryCoinGiftToUnlockRoom(RoomManager room)
  {
    if (room == null)
      return;
    int coins = BetterSingleton<PlayerCurrency>.Instance.Coins.Value;
    int renovationCost = room.RoomUnlock.RenovationCost;
    if (coins > renovationCost)
      return;
    BetterSingleton<PlayerCurrency>.Instance.AddCoins(renovationCost - coins + this.additionalCoinGift, PlayerCurrency.CurrencyTypes.Soft, "FTU_RoomRenovation", string.Empty);
  }

  private IEnumerator Introduction(float delay = 0.5f, bool overrideModal = false)
  {
    // WaitForSecondsRealtime ignores Time.timeScale, so the delay runs even while time is scaled
    // to zero.
    yield return new WaitForSecondsRealtime(delay);
    this.DialoguePanelRef.ShowDialogue(this.dialogueCharacter, this.dialogue, () =>
    {
      this.TriggerComplete();
    }, overrideModal);
  }

  public override void TriggerMoment()
  {
    base.TriggerMoment();
  }

  protected override void TriggerComplete()
  {
    StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
    base.TriggerComplete();
    StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.RR2_TryUnlockRoom, true);
  }

  public override void SetReminder()
  {
  }
}
