/// <summary>
/// The old shop panel, kept for its lock modes. InventoryShopBasePanel.LockDown takes a lock mode as
/// the index of the category to hold the panel on, so Category is the inventory's treats category.
/// </summary>
public abstract class UnitytilesShopPanel : Panel
{
    public enum LockType
    {
        Category = 2
    }
}
