/*
 * Shows a dialogue once the card reveal panel reaches its tutorial callback. PrepareMoment sets up
 * the reveal panel for tutorial use, with a callback that opens the dialogue. Closing that
 * dialogue completes the moment: the reveal panel is returned to normal and the moment is marked
 * done on the current group.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentMysteryIslandCardRewards.asset", menuName = "KittyKeeper/StoryMoments/MomentMysteryIslandCardRewards")]
public class StoryMomentMysteryIslandCardRewards : StoryMoment
{
    [Header("Details")]
    public DialogueComponent[] dialogueComponents;

    #region Properties
    private DialoguePanel DialoguePanel { get { return Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>(); } }
    private CardRevealPanel CardRevealPanel { get { return Singleton<PanelManager>.Instance.GetPanel<CardRevealPanel>(); } }
    #endregion


    public override bool IsUIMoment () {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) { return; }
        base.PrepareMoment(false);

        CardRevealPanel.ConfigureForFTU(() => { CardRevealDialogue(); });
    }

    private void CardRevealDialogue() {
        // Only dialogueComponents[0] is read, so the asset needs at least one entry.
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.FiskLofoten, dialogueComponents[0], () => { TriggerComplete(); });
    }

    public override void TriggerMoment () {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        // The reveal panel is restored here because PrepareMoment left it in its tutorial setup.
        CardRevealPanel.ReturnToNormal();

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);
        base.TriggerComplete();
    }

    public override void SetReminder () {
    }
}
