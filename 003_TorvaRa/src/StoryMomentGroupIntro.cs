/*
 * Sets up the intro group. Preparing it puts starter furniture into the house once and locks
 * sleeping, passive rewards, XP and yard rewards. GroupComplete lifts those locks when the group
 * finishes.
 */
using System.Collections.Generic;
using Facebook.MiniJSON;
using TorvaRa.Networking.NetMessages;
using UnityEngine;

[CreateAssetMenu(fileName = "Story Moment Group.asset", menuName = "KittyKeeper/StoryMomentGroups/GroupIntro")]
public class StoryMomentGroupIntro : StoryMomentGroup {
    [SerializeField] private TextAsset initialFurniture;

    protected override void PrepareGroup() {
        base.PrepareGroup();
        LoadDefaultData();
        ToggleLockdown(true);
    }
    public override void GroupComplete()
    {
        base.GroupComplete();
        ToggleLockdown(false);
    }

    /// <summary>
    /// One flag drives all four locks, so they are always set or cleared together.
    /// </summary>
    private void ToggleLockdown(bool locked)
    {
        LockdownManager.Instance.LockCatSleeping = locked;
        LockdownManager.Instance.LockPassiveRewards = locked;
        LockdownManager.Instance.LockXP = locked;
        LockdownManager.Instance.LockYardRewards = locked;
    }
    
    //Populate house with basic furniture.
    private void LoadDefaultData()
    {
        // A renovated living room marks the defaults as already loaded, so later preparations skip
        // loading. The room is marked before parsing begins.
        if (HouseController.Instance.IsRoomRenovated(HouseController.Instance.LivingRoomR01Identifier))
        {
            return;
        }
        
        //Mark living room as renovated.
        HouseController.Instance.SetRenovatedRoom(HouseController.Instance.LivingRoomR01Identifier);

        //Load in furniture
        Dictionary<string, List<FurnitureAttributes>> friendRoomSpecificFurnitureList = new Dictionary<string, List<FurnitureAttributes>>();
        // The asset is expected to hold a Rooms array whose entries each have a roomId string and
        // an Items array. Each Items array is re-serialized and wrapped as {"Items": [...]} before
        // JsonHelper.FromJson reads it. A repeated roomId makes Dictionary.Add throw.
        var dict = (Dictionary<string, object>) Json.Deserialize(initialFurniture.ToString());
        List<object> jsonFurnitureList = (List<object>) dict["Rooms"];

        foreach (object obj in jsonFurnitureList)
        {
            string fList = Json.Serialize(((Dictionary<string, object>) obj)["Items"]);
            string roomId = (string) ((Dictionary<string, object>) obj)["roomId"];
            friendRoomSpecificFurnitureList.Add(roomId, new List<FurnitureAttributes>(JsonHelper.FromJson<FurnitureAttributes>("{\"Items\":" + fList + "}")));
        }

        // Every room saves its furniture, including rooms that have no entry in the asset.
        foreach (var room in HouseController.Instance.AllRooms())
        {
            if (friendRoomSpecificFurnitureList.ContainsKey(room.RoomNumber))
            {
                room.GetComponent<RoomFurniture>().LoadItemsForFriendsRoom(friendRoomSpecificFurnitureList[room.RoomNumber]);
            }
            room.RoomFurniture.SaveItemsForRoom();
        }
    }
}
