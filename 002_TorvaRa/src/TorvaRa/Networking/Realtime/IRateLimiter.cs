namespace TorvaRa.Networking.Realtime
{
    /// <summary>
    /// Token bucket that paces outgoing realtime messages.
    /// </summary>
    public interface IRateLimiter
    {
        bool HasTokens();

        void ConsumeTokens(int count);
    }
}
