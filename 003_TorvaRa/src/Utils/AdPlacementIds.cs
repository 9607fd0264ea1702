namespace Utils
{
    /// <summary>
    /// Ad placements.
    /// </summary>
    public static class AdPlacementIds
    {
        public const string Default = "rewardedVideo";
    }
}
