/*
 * Has no setup of its own and completes the instant it is triggered. It ticks the reminder first
 * only when a default reminder text is set.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Complete On Trigger.asset", menuName = "KittyKeeper/StoryMoments/MomentCompleteOnTrigger")]

public class StoryMomentCompleteOnTrigger : StoryMoment
{
    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        // The guard makes repeated preparation calls do nothing.
        if (prepared)
            return;

        base.PrepareMoment(false);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        if(string.IsNullOrEmpty(DefaultReminderText) == false)
        {
            SetReminderTick(true);
        }
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
