/*
 * Completes as soon as it is triggered. Before that, it pushes the next kitty spawn 30 minutes
 * ahead, clears pending kitty quests and unlocks hardware purchases in the renovate panel.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentCleanUp")]

public class StoryMomentCleanUp : StoryMoment
{
    public override bool IsUIMoment()
    {
        return false;
    }

    /// <summary>
    /// This override has no prepared guard, so every call reaches the base preparation.
    /// </summary>
    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        base.PrepareMoment(false);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        
        KittySpawner.Instance.ForceSpawnTime(System.DateTime.Now.AddMinutes(30));
        KittyQuestManager.Instance.ClearPending();

        Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>().LockHardwarePurchase(false);
        RenovatePanel r = Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>();
        r.LockHardwarePurchase(false);
        TriggerComplete();
    }
}
