/*
 * Forces a level-up as a tutorial step. Preparing grants enough XP for the next level and locks
 * the level-up panel's buttons for its next showing. Triggering waits a configured delay before
 * completing.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/LevelUp")]
public class StoryMomentLevelUp : StoryMoment
{
    [SerializeField] private float triggerDelayAfterLevelUp;

    public override bool IsUIMoment() { return false; }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) { return; }
        base.PrepareMoment();
        
        // The amount is doubled when the XP doubler is active, so 200 points needed are requested
        // as 400.
        int xpNeeded = PlayerLevel.Instance.PointsForNextLevel;
        if (PlayerLevel.Instance.HasXPDoubler)
        {
            xpNeeded *= 2;
        }
        PlayerLevel.Instance.AddXP(xpNeeded, PlayerLevel.XPSources.TutorialForceLevelUp, true);

        LevelUpPanel levelupPanel = (LevelUpPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(LevelUpPanel));
        levelupPanel.LockButtonsNextShow();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        StoryMomentManager.Instance.StartCoroutine(DelayTrigger());
    }

    IEnumerator DelayTrigger()
    {
        // This is scaled time, so the delay stretches when the game is slowed.
        yield return new WaitForSeconds(triggerDelayAfterLevelUp);
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
