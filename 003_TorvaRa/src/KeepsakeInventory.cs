/// <summary>
/// Keepsakes found in the house's suitcases.
/// </summary>
public class KeepsakeInventory : Inventory<string>
{
    public static KeepsakeInventory Instance { get; private set; }

    public KeepsakeInventory()
    {
        Instance = this;
    }
}
