/*
 * A non-UI story moment that runs a one-off quest repair when triggered. It waits one frame on the
 * StoryMomentManager's coroutine host. If herbStory is unfinished, it silently completes it,
 * clears pending kitty quests, removes a quest and refreshes the quest popup. It reports
 * completion whether or not the chain was already finished.
 */
using TorvaRa;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "HerbsPhotoFix.asset", menuName = "KittyKeeper/StoryMoments/HerbsPhotoFix")]
public class StoryMomentHerbsPhotoFix : StoryMoment {
    [SerializeField]
    private StoryChain herbStory;

    public override bool IsUIMoment() {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) {
            return;
        }
        base.PrepareMoment();
    }

    public override void TriggerMoment() {
        base.TriggerMoment();
        StoryMomentManager.Instance.StartCoroutine(Process());
    }

    private IEnumerator Process() {
        // Gives control back for one frame, so the code that called TriggerMoment has returned
        // before any quest state changes.
        yield return null;

        if(!StoryChainController.Instance.StoryComplete(herbStory)) {
            StoryChainController.Instance.SilentlyComplete(herbStory);
            KittyQuestManager.Instance.ClearPending(-1);
            KittyQuestManager.Instance.Quests.RemoveQuest(1, false);
            PanelManager.Instance.GetPanel<QuestPopupPanel>().PopulateQuests();
        }

        TriggerComplete();
    }

    public override void SetReminder() {

    }

}
