namespace TorvaRa.Networking
{
    /// <summary>
    /// Which backend a request is sent to.
    /// </summary>
    public enum ServerType
    {
        Default,
        IAPVerification
    }
}
