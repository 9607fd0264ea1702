/*
 * Story moment that plays a character dialogue and, when done, reports to StoryMomentManager's
 * anytime group instead of the current group. It never posts a reminder, and its dialogue is
 * always shown as non-modal.
 */
using UnityEngine;
using TorvaRa;


[CreateAssetMenu(fileName = "New Moment AnyTime.asset", menuName = "KittyKeeper/StoryMoments/MomentAnyTime")]
public class StoryMomentAnyTime : StoryMoment
{
    [Header("Dialogue")]
    [SerializeField]
    private DialoguePanel.DialogueCharacters dialogueCharacter;
    [SerializeField]
    private DialogueComponent[] dialogueComponents;

    public override bool IsUIMoment() { return true; }
    #region Interface Methods

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        base.PrepareMoment(firstMomentAfterRestart);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
        if (dialoguePanel != null)
        {
            // If the dialogue panel is missing, nothing is shown and the moment is not completed.
            dialoguePanel.ShowDialogue(dialogueCharacter, dialogueComponents, TriggerComplete, false);
        }
    }
    #endregion

    #region Helper Methods
    /// <summary>
    /// Repeats the base completion steps in the same order, but completes the moment on the anytime
    /// group.
    /// </summary>
    protected override void TriggerComplete()
    {
        SetTick();

        StoryMomentManager.Instance.CompleteMomentOnAnytimeGroup(this);
        
        ReleaseLockDown();
        KillUITap();
    }

    public override void SetReminder() { } //overridden to stop results from base setting a reminder in the ui
    #endregion
}
