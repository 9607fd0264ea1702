// Stand-in for the Facebook.Unity delegates (Facebook SDK for Unity), written from the game's calls.
namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
