/*
 * Guides claiming a furniture reward from the daily rewards panel and placing it in the living
 * room. PrepareMoment sets the daily reward day to 0, removes any copy of rewardItem already in
 * the room, restricts room selection to R01, hooks ItemPlaced into the HUD purchase popup and
 * shows the panel with furniture forced into the house. ItemPlaced moves the tutorial hand from
 * the buy step to the done step; trigger and completion turn both hands off.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/SevenDayReward")]
public class StoryMomentSevenDayRewards : StoryMoment
{
    [SerializeField]
    ShopItem rewardItem;

    public override bool IsUIMoment() { return false; }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(firstMomentAfterRestart);

        RoomManager room = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);

        DataController.Instance.DailyRewardCurrentDay.Value = 0;

        ItemPlacement.Instance.ShowHandOnBuy = true;

        // An existing copy is marked unplaced, removed from the room's furniture and destroyed so
        // the reward can be placed fresh.
        FurnitureItem furnitureObject = room.GetFurnitureWithId(rewardItem.ItemId);
        if (furnitureObject != null)
        {
            ItemManager.Instance.SetItemPlaced(furnitureObject.Data, false);
            room.RoomFurniture.RemoveItemFromRoom(furnitureObject, false);
            Object.Destroy(furnitureObject.gameObject);
        }

        HUDPanelRef.FurniturePurchasePopup.placeSingleItemDelegate = ItemPlaced;

        Singleton<RoomSelectionManager>.Instance.ForceSingleRoomID = "R01";

        DailyRewardsPanel panel = Singleton<PanelManager>.Instance.GetPanel<DailyRewardsPanel>();
        panel.ForceAddToHouseForFurniture();
        panel.Show();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        // Calls the base completion directly, skipping this class's override, then clears both
        // hand flags itself.
        base.TriggerComplete();

        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = false;
    }

    void ItemPlaced()
    {
        // Unlocks the done step and moves the hand from buy to done once the item is placed.
        ItemPlacement.Instance.LockFurnitureDone = false;

        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = true;
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();

        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = false;
    }
}
