namespace TorvaRa.Networking
{
    /// <summary>
    /// How much a networking module logs.
    /// </summary>
    public enum LoggingMode
    {
        None,
        ErrorsOnly,
        Verbose
    }
}
