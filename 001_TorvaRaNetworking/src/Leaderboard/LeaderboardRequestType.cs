/*
 * Leaderboard operation kinds, numbered from 0 for Join through 4 for SubmitScore.
 */
namespace TorvaRa.Networking.Leaderboard
{
	public enum LeaderboardRequestType
	{
		Join,
		JoinCheck,
		GetRows,
		GetActive,
		SubmitScore
	}
}
