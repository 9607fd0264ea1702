using System;

/// <summary>
/// Leaderboard ranges.
/// </summary>
[Serializable]
public struct PlayerDataLeaderboardRanges
{
}
