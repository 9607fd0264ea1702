namespace TorvaRa.Networking.Leaderboard
{
	/// <summary>
	/// An active leaderboard.
	/// </summary>
	public class MKLeaderboard
	{
		public int id;
		public string name;
	}
}
