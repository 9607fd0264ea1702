using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The cats in a room. A room holds TotalNumberOfCats cats, plus the extra slots bought for it.
/// </summary>
public class RoomKitties : MonoBehaviour
{
    [SerializeField]
    private int totalNumberOfCats;

    private List<KittyController> kittiesInRoom = new List<KittyController>();
    private RoomManager room;

    public List<KittyController> KittiesInRoom => kittiesInRoom;
    public int TotalNumberOfCats => totalNumberOfCats;

    /// <summary>
    /// Set by the room in Start, from its saved extra slots.
    /// </summary>
    public ObservablePrefInt AdditionalNumberOfCats { get; set; }

    public void SetRoom(RoomManager room)
    {
        this.room = room;
    }

    public void EnterRoom(KittyController kitty)
    {
        if (kitty != null && !kittiesInRoom.Contains(kitty))
        {
            kittiesInRoom.Add(kitty);
        }
    }

    public void LeaveRoom(KittyController kitty)
    {
        kittiesInRoom.Remove(kitty);
    }

    public void SetAdditionalCats(int count)
    {
        AdditionalNumberOfCats.Value = count;
    }

    public bool ContainsCat(string catId)
    {
        return kittiesInRoom.Any(kitty => kitty != null && kitty.Attributes != null && kitty.Attributes.catId == catId);
    }
}
