namespace Utils
{
    /// <summary>
    /// Layer names.
    /// </summary>
    public static class LayerMasks
    {
        public const string Kitty = "Kitty";
        public const string FurnitureBuffer = "FurnitureBuffer";
        public const string Wall = "Wall";
        public const string FloatCollider = "FloatCollider";
        public const string Photo = "Photo";
        public const string RoomSelection = "RoomSelection";
        public const string PlacementGuide = "PlacementGuide";
    }
}
