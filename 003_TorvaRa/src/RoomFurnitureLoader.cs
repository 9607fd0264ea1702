/*
 * Spawns a furniture object from its shop data under a parent, at a world position and Euler
 * rotation, then names it by the item id and links it back to that data.
 */
using UnityEngine;

/// <summary>
/// Creates the furniture objects of the house from their shop items.
/// </summary>
public class RoomFurnitureLoader : Singleton<RoomFurnitureLoader>
{
    public FurnitureItem CreateFurnitureItem(ShopFurnitureItem data, Transform parent, Vector3 position)
    {
        // Zero Euler angles give an unrotated object.
        return CreateFurnitureItem(data, parent, position, Vector3.zero);
    }

    public FurnitureItem CreateFurnitureItem(ShopFurnitureItem data, Transform parent, Vector3 position, Vector3 rotation)
    {
        if (data == null || data.FurniturePrefab == null)
        {
            return null;
        }

        FurnitureItem item = Instantiate(data.FurniturePrefab, position, Quaternion.Euler(rotation), parent);
        item.name = data.ItemId;
        item.Data = data;
        return item;
    }
}
