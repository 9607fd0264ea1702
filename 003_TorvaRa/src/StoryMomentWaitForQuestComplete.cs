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

        // Quest index 0 is the one awaited; if it is missing or not a KittyQuest the moment never
        // completes from here.
        IQuest busterQuest1 = BetterSingleton<KittyQuestManager>.Instance.Quests.GetQuest(0);
        if (busterQuest1 != null)
        {
            KittyQuest busterKittyQuest1 = busterQuest1 as KittyQuest;
            // An incomplete quest leaves the moment open until it is triggered again.
            if (busterKittyQuest1 != null && busterKittyQuest1.IsComplete)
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
