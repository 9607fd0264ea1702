/*
 * Mystery Island group that stays unprepared while no cat is available for exploration. The base
 * prepared flag then stays false, so a later call can still prepare it.
 */
using Facebook.MiniJSON;
using UnityEngine;

[CreateAssetMenu(fileName = "Story Moment Group Mystery Island.asset", menuName = "KittyKeeper/StoryMomentGroups/GroupMysteryIsland")]
public class StoryMomentGroupMysteryIsland : StoryMomentGroup
{
    protected override void PrepareGroup()
    {
        if (PlayerKitties.Instance.CatsAvailableForExploration.Count < 1)
        {
            return;
        }
        base.PrepareGroup();
    }

    public override void MomentComplete(StoryMoment moment) {
        base.MomentComplete(moment);
    }

    public override void GroupComplete() {
        base.GroupComplete();
    }
}
