/*
 * A collectable keepsake whose sprites live under Keepsakes/ and whose unlocked state is kept by
 * id in the keepsake inventory.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "New Keepsake Item.asset", menuName = "KittyKeeper/KeepsakeItems/Keepsake")]
public class KeepsakeItem : CollectableItem
{
    public override string ResourceLocation
    {
        get
        {
            return "Keepsakes/";
        }
    }

    public override string ResourceThumbsLocation
    {
        get
        {
            return "Keepsakes/Thumbs/";
        }
    }

    public override bool Unlocked
    {
        get
        {
            // When a keepsakes manager is present, its debug unlock-all flag makes every keepsake
            // read as unlocked. Otherwise only inventory membership counts.
            if (KeepsakesManager.Instance != null)
                return KeepsakesManager.Instance.DebugUnlockAll || KeepsakeInventory.Instance.GetItems().Contains(id);
            return KeepsakeInventory.Instance.ContainsItem(id);
        }
        set
        {
            // Setting true adds the id to the inventory; setting false removes it.
            if (value)
                KeepsakeInventory.Instance.AddItem(id);
            else
                KeepsakeInventory.Instance.RemoveItem(id);
        }
    }
}
