/*
 * A story moment that, when first prepared, may play a dialogue and then opens the game loop panel
 * with the configured loop. If no dialogue is set, the loop panel opens at once. Triggering
 * completes the moment, and the triggered flag stops a second trigger from completing it again
 * after the same preparation.
 */
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

[CreateAssetMenu(fileName = "New Moment Game Loop.asset", menuName = "KittyKeeper/StoryMoments/MomentShowGameLoop")]
public class StoryMomentShowLoopDiagram : StoryMoment
{
    [SerializeField] private GameLoopPanel.GameLoop loopToShow;

    [SerializeField] protected DialoguePanel.DialogueCharacters dialogueCharacter;
    [SerializeField] protected DialogueComponent[] dialogue;

    private bool triggered;

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }
        base.PrepareMoment(firstMomentAfterRestart);

        DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
        // Cleared on each full preparation, so TriggerMoment completes at most once per
        // preparation.
        triggered = false;
        if (dialogue != null && dialogue.Length > 0)
        {
            // ShowLoop is the dialogue's completion callback, so the loop panel opens only after
            // the dialogue ends.
            dialoguePanel.ShowDialogue(dialogueCharacter, dialogue, ShowLoop, false);
        }
        else
        {
            ShowLoop();
        }
    }


    public override void TriggerMoment()
    {
        if (triggered)
        {
            return;
        }

        base.TriggerMoment();

        TriggerComplete();

        triggered = true;
    }


    private void ShowLoop()
    {
        MKLog.Log("ShowLoop called.", "cyan");
        GameLoopPanel panel = PanelManager.Instance.GetPanel<GameLoopPanel>();
        panel.ShowWithGameLoop(this.loopToShow);
    }
}
