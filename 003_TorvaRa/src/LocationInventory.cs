/// <summary>
/// Map locations the player has unlocked.
/// </summary>
public class LocationInventory : Inventory<string>
{
    public static LocationInventory Instance { get; private set; }

    public LocationInventory()
    {
        Instance = this;
    }
}
