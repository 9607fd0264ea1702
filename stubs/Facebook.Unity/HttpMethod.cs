// Stand-in for Facebook.Unity.HttpMethod (Facebook SDK for Unity), written from the game's calls.
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}
