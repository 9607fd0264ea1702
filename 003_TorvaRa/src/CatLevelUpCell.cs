/*
 * Shows one unlocked item on the level-up panel and, on tap, sends the player to where that item
 * is used, chosen by the item's runtime type, then hides the level-up panel. Findable furniture
 * opens the map at the location that holds it, or the plain map when none is found. Other
 * furniture opens the store with it selected, a location opens the map on itself, and a keepsake
 * opens the inventory on its keepsakes category.
 */
using UnityEngine;

public class CatLevelUpCell : MonoBehaviour
{
	[SerializeField]
	ManagedImage item;

	private ScriptableObject unlockItem;

	public void ConfigureCell(ScriptableObject unlockItem, ManagedSprite.ParameterWrapper spriteParameterWrapper)
	{
        this.unlockItem = unlockItem;
		item.SetSprite(spriteParameterWrapper);
	}

    public void OnItemSelect()
    {
        // The three type checks are independent ifs, so an item of none of these types only hides
        // the level-up panel.
        if (unlockItem is ShopFurnitureItem)
        {
            var item = unlockItem as ShopFurnitureItem;
            if (item.IsFindable)
            {
                LocationItem location = ItemManager.Instance.FindLocationForItem(item);
                if (location != null)
                {
                    PanelManager.Instance.GetPanel<MapPanel>().ShowWithLocation(location);
                }
                else
                {
                    PanelManager.Instance.GetPanel<MapPanel>().Show();
                }
            }
            else
            {
                PanelManager.Instance.GetPanel<StorePanel>().ShowWithSelectedItem(item);
            }
        }
        if (unlockItem is LocationItem)
        {
            MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
            if (mapPanel != null)
            {
                mapPanel.ShowWithLocation(unlockItem as LocationItem);
            }
        }
        if (unlockItem is KeepsakeItem)
        {
            InventoryPanel panel = PanelManager.Instance.GetPanel<InventoryPanel>();
            if (panel != null)
            {
                panel.ShowWithCategory(InventoryPanel.CategoryType.Keepsakes);
            }
        }
        // Runs for every item type, after any destination panel has been opened.
        PanelManager.Instance.GetPanel<CatLevelUpPanel>().Hide();
    }
}
