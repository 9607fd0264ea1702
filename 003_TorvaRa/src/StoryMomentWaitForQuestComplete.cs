/*
 * A story moment that completes on trigger only if the quick quest slot holds a KittyQuest that is
 * already complete. Otherwise the trigger does nothing and the moment stays open. Preparation only
 * passes the restart flag to the base class.
 */
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;
using TorvaRa.Quests;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/Story WaitForQuestComplete")]
public class StoryMomentWaitForQuestComplete : StoryMoment
{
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
        base.PrepareMoment(firstMomentAfterRestart);
    }


    public override void TriggerMoment()
    {
        base.TriggerMoment();

        IQuest quest = BetterSingleton<KittyQuestManager>.Instance.Quests.GetQuest(KittyQuestManager.QUICK_QUEST_SLOT);
        if (quest != null)
        {
            KittyQuest kittyQuest = quest as KittyQuest;
            if (kittyQuest != null && kittyQuest.IsComplete)
            {
                TriggerComplete();
            }
        }
    }


    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
