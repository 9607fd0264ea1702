/*
 * Base for managers of one kind of collectable: subclasses supply the inventory and the type name,
 * while this class holds the serialized item list. Collected IDs come from the inventory, or from
 * every listed item when DebugUnlockAll is set.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CollectableManager : MonoBehaviour
{
    public abstract Inventory<string> Inventory { get; }

    [SerializeField]
    private List<CollectableItem> items;
    public bool DebugUnlockAll { get; protected set; }
    public List<CollectableItem> Items
    {
        get
        {
            return items;
        }
    }

    protected CollectableManager()
    {
        
    }

    public abstract string GetCollectableType();

#region Actions

    public CollectableItem GetCollectableWithID(string id)
    {
        // Linear search that returns the first item with the ID, or null.
        foreach (var item in items)
        {
            if (item.ID == id)
                return item;
        }

        return null;
    }

    public virtual List<string> GetCollectedIDs()
    {
        if (DebugUnlockAll)
        {
            List<string> collectedIDs = new List<string>();
            foreach (var item in Items)
            {
                collectedIDs.Add(item.ID);
            }

            return collectedIDs;
        }
        else
        {
            return Inventory.GetItems();
        }

    }

#endregion
}
