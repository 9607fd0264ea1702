/// <summary>
/// Scrapbook pieces the player has collected.
/// </summary>
public class ScrapbookInventory : Inventory<string>
{
    public static ScrapbookInventory Instance { get; private set; }

    public ScrapbookInventory()
    {
        Instance = this;
    }
}
