/*
 * A collectable scrapbook entry stored under Scrapbook/ resources, with translations under
 * Scrapbook/ plus the id. Its display name is read from the Title entry. The unlocked state lives
 * by id in the scrapbook inventory.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "New Scrapbook Item.asset", menuName = "KittyKeeper/Scrapbook Item/scrap")]
public class ScrapbookItem : CollectableItem
{
    public override string ResourceLocation
    {
        get
        {
            return "Scrapbook/";
        }
    }

    public override string ResourceThumbsLocation
    {
        get
        {
            return "Scrapbook/Thumbs/";
        }
    }
    protected override string TranslationTerm
    {
        get
        {
            return string.Format("Scrapbook/{0}", id);
        }
    }

    public override string DisplayName
    {
        get
        {
            return Translation.Get(TranslationTerm + "/Title");
        }
    }

    public override bool Unlocked
    {
        get
        {
            // No scrapbook inventory means locked. Otherwise the controller's debug unlock-all
            // flag or membership in the inventory unlocks the entry.
            if (ScrapbookInventory.Instance != null)
                return ScrapbookController.Instance.DebugUnlockAll || ScrapbookInventory.Instance.GetItems().Contains(id);
            return false;
        }
        set
        {
            // Setting true adds the id to the inventory; setting false removes it.
            if (value)
                ScrapbookInventory.Instance.AddItem(id);
            else
                ScrapbookInventory.Instance.RemoveItem(id);
        }
    }
}
