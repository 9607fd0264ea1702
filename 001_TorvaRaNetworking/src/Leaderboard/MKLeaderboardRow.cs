using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.Leaderboard
{
	/// <summary>
	/// A user's score on a leaderboard.
	/// </summary>
	public class MKLeaderboardRow
	{
		public MKUser user;
		public long score;
	}
}
