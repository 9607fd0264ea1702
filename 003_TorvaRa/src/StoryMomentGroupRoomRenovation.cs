/*
 * Room renovation group. Its overrides only call the base class, so it behaves as a plain linear
 * story group creatable from the asset menu.
 */
using UnityEngine;
using TorvaRa.Networking.NetMessages;

[CreateAssetMenu(fileName = "StoryMomentGroupRoomRenovation.asset", menuName = "KittyKeeper/StoryMomentGroups/GroupRoomRenovation")]
public class StoryMomentGroupRoomRenovation : StoryMomentGroup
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
