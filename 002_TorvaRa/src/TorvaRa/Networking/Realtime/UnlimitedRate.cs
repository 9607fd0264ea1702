/*
 * Rate limiter that never throttles: HasTokens is always true and ConsumeTokens does nothing.
 */
namespace TorvaRa.Networking.Realtime
{
    public class UnlimitedRate : IRateLimiter
    {
        public UnlimitedRate()
        {
        }

        public bool HasTokens()
        {
            return true;
        }

        public void ConsumeTokens(int count)
        {
            
        }
    }
}
