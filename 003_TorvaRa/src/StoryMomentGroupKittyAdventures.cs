/*
 * Kitty Adventures group. Its overrides only call the base class, so it behaves as a plain linear
 * story group creatable from the asset menu.
 */
using Facebook.MiniJSON;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "Story Moment Group Kitty Adventures.asset", menuName = "KittyKeeper/StoryMomentGroups/GroupKittyAdventures")]
public class StoryMomentGroupKittyAdventures : StoryMomentGroup
{
    protected override void PrepareGroup() {
        base.PrepareGroup();
    }
    public override void MomentComplete(StoryMoment moment) {
        base.MomentComplete(moment);
    }
    public override void GroupComplete() {
        base.GroupComplete();
    }
}
