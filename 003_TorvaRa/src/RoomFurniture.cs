/*
 * Each room keeps a list of the furniture objects it owns. Start fills it once: the player's house
 * loads the layout saved under the room's number, and a friend's house builds the friend's layout
 * for that room. SetUpRoom must run before Start and before any save or load, since the prefs key
 * and log messages read the room number. Saving writes each item's id, world position and
 * rotation. Loading destroys the current items and rebuilds them through the shared furniture
 * loader.
 */
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;

/// <summary>
/// The furniture placed in a room, saved per room as a list of FurnitureAttributes.
/// </summary>
public class RoomFurniture : MonoBehaviour
{
    private const string roomFurnitureKey = "RoomFurniture_";

    private List<FurnitureItem> loadedItems = new List<FurnitureItem>();
    private RoomManager room;

    public List<FurnitureItem> LoadedItems => loadedItems;

    /// <summary>
    /// For room number 2 the key is RoomFurniture_2.
    /// </summary>
    private string PrefsKey => roomFurnitureKey + room.RoomNumber;

    public void SetUpRoom(RoomManager room)
    {
        this.room = room;
    }

    private void Start()
    {
        // Rooms are filled once every room and loader has woken; a friend's house shows the
        // friend's furniture instead of the player's.
        if (FriendHouseController.Instance == null)
        {
            LoadItemsForRoom();
        }
        else if (FriendHouseData.FriendFurniture != null && FriendHouseData.FriendFurniture.ContainsKey(room.RoomNumber))
        {
            LoadItemsForFriendsRoom(FriendHouseData.FriendFurniture[room.RoomNumber]);
        }
    }

    public void AddItemToRoom(FurnitureItem item)
    {
        // Null and already-listed items are ignored, so no item is listed twice. Re-parenting
        // keeps the item's world position, and nothing is saved here.
        if (item == null || loadedItems.Contains(item))
        {
            return;
        }

        loadedItems.Add(item);
        item.transform.SetParent(transform, true);
    }

    public void RemoveItemFromRoom(FurnitureItem item, bool save = true)
    {
        // Only an item that was in the list leads to a save. Its object stays in the scene.
        if (!loadedItems.Remove(item))
        {
            return;
        }

        if (save)
        {
            SaveItemsForRoom();
        }
    }

    /// <summary>
    /// Without destroyItems the objects stay in the scene but are no longer tracked or saved.
    /// </summary>
    public void ClearRoom(bool destroyItems = false)
    {
        if (destroyItems)
        {
            foreach (FurnitureItem item in loadedItems)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
        }

        loadedItems.Clear();
    }

    public void SaveItemsForRoom()
    {
        List<FurnitureAttributes> attributes = new List<FurnitureAttributes>();
        foreach (FurnitureItem item in loadedItems)
        {
            // Destroyed items and items without data are skipped, so they drop out of the next
            // load.
            if (item == null || item.Data == null)
            {
                continue;
            }

            attributes.Add(new FurnitureAttributes()
            {
                itemId = item.Data.ItemId,
                position = item.transform.position,
                rotation = item.transform.eulerAngles
            });
        }

        JsonHelper.SaveMKNetJson(PrefsKey, attributes.ToArray());
    }

    public void LoadItemsForRoom()
    {
        // The current items are destroyed first, so loading twice does not duplicate furniture.
        ClearRoom(true);

        FurnitureAttributes[] saved = JsonHelper.FromMKNetJson<FurnitureAttributes>(PrefsKey);
        // With no saved layout the room is left empty.
        if (saved == null)
        {
            return;
        }

        foreach (FurnitureAttributes attributes in saved)
        {
            CreateItem(attributes);
        }
    }

    /// <summary>
    /// A layout given to the player's own house, such as the starting furniture, becomes the
    /// player's placed furniture.
    /// </summary>
    public void LoadItemsForFriendsRoom(List<FurnitureAttributes> items)
    {
        if (items == null)
        {
            return;
        }

        foreach (FurnitureAttributes attributes in items)
        {
            FurnitureItem item = CreateItem(attributes);
            // Only in the player's own house is each built item also marked as placed in the item
            // manager.
            if (item != null && FriendHouseController.Instance == null)
            {
                ItemManager.Instance.SetItemPlaced(item.Data, true);
            }
        }
    }

    private FurnitureItem CreateItem(FurnitureAttributes attributes)
    {
        if (attributes == null)
        {
            return null;
        }

        ShopFurnitureItem data = ItemManager.GetShopItem(attributes.itemId) as ShopFurnitureItem;
        // An id with no furniture entry is logged and skipped, and the rest of the layout still
        // loads.
        if (data == null)
        {
            MKLog.Log(string.Format("RoomFurniture: no furniture with id {0} for room {1}", attributes.itemId, room.RoomNumber), "orange");
            return null;
        }

        FurnitureItem item = RoomFurnitureLoader.Instance.CreateFurnitureItem(data, transform, attributes.position, attributes.rotation);
        if (item != null)
        {
            // Built items join the list without being saved; a later SaveItemsForRoom writes them
            // under this room's key.
            loadedItems.Add(item);
        }
        return item;
    }
}
