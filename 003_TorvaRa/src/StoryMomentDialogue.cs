/*
 * Story moment that shows a character dialogue and completes when the dialogue panel calls back.
 * If that panel cannot be found, it completes at once. It never posts a reminder.
 */
using UnityEngine;

[CreateAssetMenu(fileName="New Moment Dialogue.asset", menuName="KittyKeeper/StoryMoments/MomentDialogue")]
public class StoryMomentDialogue : StoryMoment
{
    [SerializeField]
    protected DialoguePanel.DialogueCharacters dialogueCharacter;

    [SerializeField]
    protected DialogueComponent[] dialogue;

    public override bool IsUIMoment() { return true; }

    #region Interface Methods

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        TorvaRa.MKLog.Log("Trigger dialogue moment: (" + Time.frameCount + ")" + this.name);

        DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
        if (dialoguePanel != null)
        {
            // The first entry's modal flag sets modality for the whole sequence, so dialogue must
            // hold at least one entry.
            dialoguePanel.ShowDialogue(dialogueCharacter, dialogue, TriggerComplete, dialogue[0].modal);
        } else
        {
            TorvaRa.MKLog.Log("DialoguePanel not found, triggering complete early.", "green");
            // Completing right away still releases the moment's locks, so the flow does not stall.
            TriggerComplete();
        }
    }

    #endregion

    #region Helper Methods
    protected override void TriggerComplete()
    {
        Debug.LogFormat("StoryMomentDialogue TriggerComplete called {0} ", Time.frameCount);
        base.TriggerComplete();
    }

    public override void SetReminder() { } //overridden to stop results from base setting a reminder in the ui
    #endregion
}
