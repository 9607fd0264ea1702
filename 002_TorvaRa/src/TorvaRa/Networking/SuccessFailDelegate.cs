namespace TorvaRa.Networking
{
    /// <summary>
    /// Completion callback of the networking modules.
    /// </summary>
    public delegate void SuccessFailDelegate(bool success);
}
