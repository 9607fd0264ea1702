namespace Utils
{
    /// <summary>
    /// Scene names.
    /// </summary>
    public static class Scenes
    {
        public const string LoaderScene = "LoaderScene";
        public const string Home = "Home";
    }
}
