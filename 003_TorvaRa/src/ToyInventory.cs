/// <summary>
/// Toys unlocked by levelling up.
/// </summary>
public class ToyInventory : Inventory<string>
{
    public static ToyInventory Instance { get; private set; }

    public ToyInventory()
    {
        Instance = this;
    }
}
