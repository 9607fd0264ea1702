namespace TorvaRa.Networking.Leaderboard
{
	/// <summary>
	/// teamOnly asks for the members of the user's team, otherwise for the teams' rows.
	/// </summary>
	public class MKRequestTeamLeaderboard : MKRequestBody
	{
		public int leaderboardId;
		public bool teamOnly;
	}
}
