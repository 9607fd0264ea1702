namespace TorvaRa.Networking.UserData
{
    /// <summary>
    /// The side a conflict resolver keeps when local and server data differ.
    /// </summary>
    public enum ConflictResolutionType
    {
        Local,
        Remote
    }
}
