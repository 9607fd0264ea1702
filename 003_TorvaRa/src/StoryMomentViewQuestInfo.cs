/*
 * A story moment for the quest info tutorial. Preparation plays the first Jude dialogue. When it
 * closes, the HUD is locked under an overlay, and the quest popup shows its FTU hand with details
 * locked and cells unlocked. The details popup is also told to show its hand on the Info target. A
 * MessagePanel hide unlocks details and cells and plays the second dialogue, and the moment
 * completes when the quest details are hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;
using TorvaRa.Quests;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/ViewQuestInfo")]
public class StoryMomentViewQuestInfo : StoryMoment
{
    [SerializeField] private DialogueComponent[] firstDialogue;
    [SerializeField] private DialogueComponent[] secondDialogue;
    

    public override bool IsUIMoment()
    {
        return false;
    }


    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }
        base.PrepareMoment(false);
        

        
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, firstDialogue, OnFirstDialogueComplete, false);
    }

    private void OnFirstDialogueComplete()
    {
        HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hud.ShowOverlay(true);
        hud.LockButtons(hud.AllButtons());

        QuestPopupPanel questPopupPanel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
        questPopupPanel.ShowFTUHand();
        questPopupPanel.LockDetails();
        questPopupPanel.UnlockCells();
        questPopupPanel.onDetailsHidden += OnDetailsHidden;

        QuestDetailsPopup.ShowFTUHandOnNext(QuestDetailsPopup.FTUHandTarget.Info);

        // Now we must wait for the message to be finished before triggering the second dialogue.
        PanelManager.Instance.onPanelHidden += OnPanelHidden;
        
    }

    private void OnPanelHidden(Panel panel)
    {
        if(panel is MessagePanel)
        {
            // Unsubscribed on the first MessagePanel hide, so the second dialogue plays only once.
            PanelManager.Instance.onPanelHidden -= OnPanelHidden;
            PanelManager.Instance.GetPanel<QuestPopupPanel>().UnlockDetails();
            PanelManager.Instance.GetPanel<QuestPopupPanel>().UnlockCells();
            PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, secondDialogue, null, false);
        }
    }

    private void OnDetailsHidden(IQuest quest)
    {
        // Unsubscribed before completing, so the HideDetails call in TriggerComplete cannot reach
        // this handler again.
        PanelManager.Instance.GetPanel<QuestPopupPanel>().onDetailsHidden -= OnDetailsHidden;
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        PanelManager.Instance.GetPanel<QuestPopupPanel>().HideDetails(true);
        base.TriggerComplete();
    }
}
