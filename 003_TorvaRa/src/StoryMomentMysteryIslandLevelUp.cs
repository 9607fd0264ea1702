/*
 * Waits for a cat level-up panel to close, with a dialogue shown when the moment triggers.
 * PrepareMoment only starts listening for panels being hidden, and TriggerMoment plays the
 * dialogue. Hiding a CatLevelUpPanel completes the moment, marks it done on the current group and
 * then triggers the Storage moment.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentMysteryIslandLevelUp.asset", menuName = "KittyKeeper/StoryMoments/MomentMysteryIslandLevelUp")]
public class StoryMomentMysteryIslandLevelUp : StoryMoment
{
    public DialogueComponent[] dialogueComponents;

    #region Properties
    private DialoguePanel DialoguePanel { get { return Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>(); } }
    #endregion


    public override bool IsUIMoment () {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) { return; }
        base.PrepareMoment(false);

        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        // The handler is attached at preparation, so a CatLevelUpPanel hidden even before
        // TriggerMoment runs still completes the moment.
        Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;
    }

    private void LevelUpDialogue() {
        // The dialogue's callback is empty; progress depends only on the CatLevelUpPanel being
        // hidden.
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.FiskLofoten, dialogueComponents[0], () => {
        });
    }

    private void OnPanelHidden(Panel panel)
    {
        if (panel is CatLevelUpPanel) {
            TriggerComplete();
        }
    }

    public override void TriggerMoment () {
        base.TriggerMoment();

        LevelUpDialogue();
    }

    protected override void TriggerComplete()
    {
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);
        base.TriggerComplete();

        // Storage is triggered after base.TriggerComplete, so it starts only once this moment has
        // finished its own completion.
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.Storage);
    }

    public override void SetReminder () {
    }
}
