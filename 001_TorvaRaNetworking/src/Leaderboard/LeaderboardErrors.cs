/*
 * Messages for failed leaderboard lookups and score submissions, including plain submissions
 * rejected by team leaderboards and by leaderboards whose event has ended.
 */
namespace TorvaRa.Networking.Leaderboard
{
	public static class LeaderboardErrors
	{
		public const string NOT_FOUND = "Unable to locate leaderboard with that ID";
		public const string NOT_ACTIVE = "Leaderboard no longer active.";
		public const string TEAM_LEADERBOARD = "Leaderboard is marked as a team leaderboard submit scores using SubmitTeamLeaderboardScore instead.";
		public const string EVENT_NOT_ACTIVE = "Unable to post leaderboard score, associated event is no longer active.";
	}
}
