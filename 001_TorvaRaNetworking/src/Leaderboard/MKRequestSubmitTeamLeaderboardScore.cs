namespace TorvaRa.Networking.Leaderboard
{
	/// <summary>
	/// Adds a score for the requesting user's team.
	/// </summary>
	public class MKRequestSubmitTeamLeaderboardScore : MKRequestBody
	{
		public int leaderboardId;
		public long score;
		public int associatedEventId;
	}
}
