/*
 * Shows a rewards dialogue one unscaled second after preparation; finishing it completes the
 * moment and triggers RR6_ExploreLoop.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "StoryMomentRoomRenovationRewards.asset", menuName = "KittyKeeper/StoryMoments/MomentRoomRenovationRewards")]
public class StoryMomentRoomRenovationRewards : StoryMoment
{
  [SerializeField]
  [Header("Dialogue")]
  private DialoguePanel.DialogueCharacters dialogueCharacter;
  [SerializeField]
  private DialogueComponent[] dialogue;

  public override bool IsUIMoment()
  {
    return false;
  }

  public override void PrepareMoment(bool firstMomentAfterRestart = false)
  {
    if (this.prepared)
      return;
    base.PrepareMoment(false);
    StoryMomentManager.Instance.StartCoroutine(this.RewardsDialogue(1f));
  }

  private IEnumerator RewardsDialogue(float delay = 1f)
  {
    // WaitForSecondsRealtime keeps the delay independent of Time.timeScale.
    yield return new WaitForSecondsRealtime(delay);
    PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(this.dialogueCharacter, this.dialogue, () =>
    {
      this.TriggerComplete();
    }, false);
  }

  public override void TriggerMoment()
  {
    base.TriggerMoment();
  }

  /// <summary>
  /// The moment is completed on its group before the next trigger fires, so RR6_ExploreLoop starts
  /// after this moment is done.
  /// </summary>
  protected override void TriggerComplete()
  {
    StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
    base.TriggerComplete();
    StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.RR6_ExploreLoop, true);
  }

  public override void SetReminder()
  {
  }
}
