using System.Collections.Generic;

namespace TorvaRa.Networking.Leaderboard
{
	/// <summary>
	/// Asks for the rows of the given friends on a leaderboard.
	/// </summary>
	public class MKRequestFriendsLeaderboard : MKRequestBody
	{
		public int leaderboardId;
		public List<string> friendsUserIds;
	}
}
