using System;
using System.Collections.Generic;
using TorvaRa.Networking;
using TorvaRa.Networking.Events;
using TorvaRa.Networking.Leaderboard;

/// <summary>
/// A Kitty Adventures challenge: a live server event with a leaderboard, in which players collect
/// the event's challenge item while exploring.
/// </summary>
public class KittyAdventureEvent
{
    public const string ChallengeItemKey = "challengeItem";

    private readonly MKEvent serverEvent;
    private List<MKLeaderboardRow> leaderboard = new List<MKLeaderboardRow>();

    public KittyAdventureEvent(MKEvent serverEvent)
    {
        this.serverEvent = serverEvent;
    }

    public MKEvent ServerEvent
    {
        get
        {
            return serverEvent;
        }
    }

    public int Id
    {
        get
        {
            return serverEvent.id;
        }
    }

    public int LeaderboardId
    {
        get
        {
            return serverEvent.leaderboardId;
        }
    }

    public string ChallengeItem
    {
        get
        {
            return serverEvent.TryGetValue(ChallengeItemKey, string.Empty);
        }
    }

    /// <summary>
    /// Zero or less once the challenge has begun.
    /// </summary>
    public TimeSpan TimeUntilStart
    {
        get
        {
            return -serverEvent.GetTimeSinceStart();
        }
    }

    public TimeSpan TimeRemaining
    {
        get
        {
            return serverEvent.GetTimeRemaining();
        }
    }

    /// <summary>
    /// The rows of the last leaderboard update, highest score first.
    /// </summary>
    public List<MKLeaderboardRow> CurrentLeaderboard()
    {
        return leaderboard;
    }

    public void UpdateLeaderboard(List<MKLeaderboardRow> rows)
    {
        if (rows == null)
        {
            return;
        }

        leaderboard = rows;
    }
}
