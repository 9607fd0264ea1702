// Stand-in for BaseTenjin (Tenjin SDK), written from the game's calls.
public class BaseTenjin
{
    private readonly string apiKey;

    internal BaseTenjin(string apiKey)
    {
        this.apiKey = apiKey;
    }

    /// <summary>
    /// All empty here; the real SDK sends these to Tenjin.
    /// </summary>
    public void Connect()
    {
    }

    public void OptIn()
    {
    }

    public void OptOut()
    {
    }

    public void SendEvent(string eventName)
    {
    }

    public void SendEvent(string eventName, string eventValue)
    {
    }

    public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
    {
    }
}
