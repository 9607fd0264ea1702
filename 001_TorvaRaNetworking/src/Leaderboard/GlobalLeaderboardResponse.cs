namespace TorvaRa.Networking.Leaderboard
{
	/// <summary>
	/// Answer to a global leaderboard request.
	/// </summary>
	public class GlobalLeaderboardResponse
	{
	}
}
