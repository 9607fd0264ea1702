namespace TorvaRa.Networking.Leaderboard
{
	/// <summary>
	/// A leaderboard operation; score and associatedEventId are read by SubmitScore only.
	/// </summary>
	public class MKRequestLeaderboard : MKRequestBody
	{
		public LeaderboardRequestType action;
		public int leaderboardId;
		public long score;
		public int associatedEventId;
	}
}
