namespace TorvaRa.Networking.Leaderboard
{
	/// <summary>
	/// A team's total score on a team leaderboard.
	/// </summary>
	public class MKTeamLeaderboardRow
	{
		public long score;
	}
}
