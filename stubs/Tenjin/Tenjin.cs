// Stand-in for Tenjin (Tenjin SDK), written from the game's calls.
public static class Tenjin
{
    private static BaseTenjin instance;

    public static BaseTenjin getInstance(string apiKey)
    {
        if (instance == null)
        {
            instance = new BaseTenjin(apiKey);
        }
        return instance;
    }
}
