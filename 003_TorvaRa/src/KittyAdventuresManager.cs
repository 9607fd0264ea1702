using System;
using System.Collections.Generic;
using TorvaRa;
using TorvaRa.Networking;
using TorvaRa.Networking.Events;
using TorvaRa.Networking.Leaderboard;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;

/// <summary>
/// Kitty Adventures: timed challenges read from the server's live events. A challenge is a live
/// event with a leaderboard and a "challengeItem" value; cats bring that item home from exploring,
/// the running total is the player's leaderboard score, and ribbons buy the ribbon store's rewards.
/// </summary>
public class KittyAdventuresManager : BetterSingleton<KittyAdventuresManager>
{
    public enum ServerQueryCalls
    {
        ActiveEventsUpdate,
        LeaderboardUpdate
    }

    /// <summary>
    /// The gift boxes given for the ranks from minimumRank to maximumRank (1 is first).
    /// </summary>
    [Serializable]
    public class RewardTier
    {
        public int minimumRank;
        public int maximumRank;
        public KittyAdventuresGiftBox[] giftBox;
    }

    private const string prefsPrefix = "KittyAdventuresManager_";

    [SerializeField]
    private bool disabled;

    [SerializeField]
    private int unlockLevel = 1;

    [SerializeField]
    private int eventLookAheadHours = 24;

    [Header("Ribbon store")]
    [SerializeField]
    private List<KittyAdventuresReward> adventuresKittyRewards = new List<KittyAdventuresReward>();

    [SerializeField]
    private List<KittyAdventuresReward> adventuresHatRewards = new List<KittyAdventuresReward>();

    [Header("Leaderboard gift boxes")]
    [SerializeField]
    private List<RewardTier> rewardTiers = new List<RewardTier>();

    [SerializeField]
    private RewardTier defaultRewardTier;

    private KittyAdventureEvent currentChallenge;
    private ObservablePrefInt ribbonAmount;
    private ObservablePrefInt currentKittyCount;

    #region Static API

    public static bool IsKittyAdventuresDisabled
    {
        get
        {
            return InstanceIsNull || Instance.disabled;
        }
    }

    /// <summary>
    /// The running or upcoming challenge of the last events update; null when there is none.
    /// </summary>
    public static KittyAdventureEvent CurrentChallenge
    {
        get
        {
            return IsKittyAdventuresDisabled ? null : Instance.currentChallenge;
        }
    }

    public static bool CanGiveChallengeRewards
    {
        get
        {
            return !IsKittyAdventuresDisabled && Instance.IsChallengeReadyAndAvailable;
        }
    }

    /// <summary>
    /// The first gift box of the tier holding the rank, else of the default tier.
    /// </summary>
    public static KittyAdventuresGiftBox GetGiftBoxForRank(int rank)
    {
        if (InstanceIsNull)
        {
            return null;
        }

        foreach (RewardTier tier in Instance.rewardTiers)
        {
            if (tier != null && rank >= tier.minimumRank && rank <= tier.maximumRank && tier.giftBox != null && tier.giftBox.Length > 0)
            {
                return tier.giftBox[0];
            }
        }

        RewardTier defaultTier = Instance.DefaultRewardTier;
        return defaultTier != null && defaultTier.giftBox != null && defaultTier.giftBox.Length > 0 ? defaultTier.giftBox[0] : null;
    }

    #endregion

    #region Properties

    public ObservablePrefInt RibbonAmount => ribbonAmount;

    public List<KittyAdventuresReward> AdventuresKittyRewards => adventuresKittyRewards;

    public List<KittyAdventuresReward> AdventuresHatRewards => adventuresHatRewards;

    public RewardTier DefaultRewardTier => defaultRewardTier;

    /// <summary>
    /// Counts the adventure kitties given, so each gets its own id.
    /// </summary>
    public int CurrentKittyCount
    {
        get
        {
            return currentKittyCount.Value;
        }
        set
        {
            currentKittyCount.Value = value;
        }
    }

    public bool IsMKNetAvailable => MKUserID.CurrentUser != null;

    public bool KittyAdventuresUnlocked => BetterSingleton<PlayerLevel>.Instance != null && BetterSingleton<PlayerLevel>.Instance.Level.Value >= unlockLevel;

    public bool IsChallengeQueued => currentChallenge != null && currentChallenge.TimeRemaining > TimeSpan.Zero;

    public bool CurrentChallengeStarted => currentChallenge != null && currentChallenge.TimeUntilStart <= TimeSpan.Zero;

    public TimeSpan AdventureTimeRemaining => currentChallenge != null ? currentChallenge.TimeRemaining : TimeSpan.Zero;

    public TimeSpan TimeRemainingUntilAdventureStarts => currentChallenge != null ? currentChallenge.TimeUntilStart : TimeSpan.Zero;

    /// <summary>
    /// A challenge is on, has an item to collect, the feature is unlocked and the server can be
    /// reached.
    /// </summary>
    public bool IsChallengeReadyAndAvailable =>
        IsMKNetAvailable &&
        KittyAdventuresUnlocked &&
        CurrentChallengeStarted &&
        IsChallengeQueued &&
        !string.IsNullOrEmpty(currentChallenge.ChallengeItem);

    public bool CanKittyAdventuresBeIntroduced => IsChallengeReadyAndAvailable;

    /// <summary>
    /// The player has collected challenge items in the current challenge.
    /// </summary>
    public bool ChallengeHasBeenEntered => currentChallenge != null && MKPlayerPrefs.GetBool(ChallengeKey("Entered"), false);

    public bool ChallengeFirstScoreSubmitted => currentChallenge != null && MKPlayerPrefs.GetBool(ChallengeKey("FirstScoreSubmitted"), false);

    public bool IsChestRewardClaimed
    {
        get { return MKPlayerPrefs.GetBool(ChallengeKey("ChestRewardClaimed"), false); }
        set { MKPlayerPrefs.SetBool(ChallengeKey("ChestRewardClaimed"), value); }
    }

    public bool IsHatRewardClaimed
    {
        get { return MKPlayerPrefs.GetBool(ChallengeKey("HatRewardClaimed"), false); }
        set { MKPlayerPrefs.SetBool(ChallengeKey("HatRewardClaimed"), value); }
    }

    #endregion

    protected override void Initialize()
    {
        ribbonAmount = new ObservablePrefInt(prefsPrefix + "RibbonAmount", 0);
        currentKittyCount = new ObservablePrefInt(prefsPrefix + "CurrentKittyCount", 0);
    }

    private void Start()
    {
        ServerQuery(ServerQueryCalls.ActiveEventsUpdate);
    }

    private void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            ServerQuery(ServerQueryCalls.ActiveEventsUpdate);
        }
    }

    /// <summary>
    /// Per-challenge pref key, so a new challenge starts with nothing collected.
    /// </summary>
    private string ChallengeKey(string name)
    {
        return string.Format("{0}{1}_{2}", prefsPrefix, name, currentChallenge != null ? currentChallenge.Id : -1);
    }

    public bool CanSpendRibbon(int amount)
    {
        return ribbonAmount.Value - amount >= 0;
    }

    public int GetChallengeItemCount()
    {
        return MKPlayerPrefs.GetInt(ChallengeKey("ChallengeItems"), 0);
    }

    /// <summary>
    /// Adds challenge items to the player's total and submits the total as the leaderboard score.
    /// </summary>
    public void AwardChallengeItems(int amount)
    {
        if (currentChallenge == null)
        {
            return;
        }

        KittyAdventureEvent challenge = currentChallenge;
        int count = GetChallengeItemCount() + amount;
        MKPlayerPrefs.SetInt(ChallengeKey("ChallengeItems"), count);
        MKPlayerPrefs.SetBool(ChallengeKey("Entered"), true);

        if (!challenge.ServerEvent.HasLeaderboard)
        {
            return;
        }

        MKLeaderboards.SubmitLeaderboardScore(challenge.LeaderboardId, count, challenge.Id, delegate (bool success)
        {
            if (!success || challenge != currentChallenge)
            {
                return;
            }

            MKPlayerPrefs.SetBool(ChallengeKey("FirstScoreSubmitted"), true);
            ServerQuery(ServerQueryCalls.LeaderboardUpdate);
        });
    }

    /// <summary>
    /// The player's 1-based place on the last leaderboard update, or -1 when not on it.
    /// </summary>
    public int GetCurrentLeaderboardRank(bool updateLeaderboard)
    {
        if (updateLeaderboard)
        {
            ServerQuery(ServerQueryCalls.LeaderboardUpdate);
        }

        if (currentChallenge == null || MKUserID.CurrentUser == null)
        {
            return -1;
        }

        List<MKLeaderboardRow> rows = currentChallenge.CurrentLeaderboard();
        for (int i = 0; i < rows.Count; i++)
        {
            if (rows[i] != null && rows[i].user != null && rows[i].user.userId == MKUserID.CurrentUser.userId)
            {
                return i + 1;
            }
        }

        return -1;
    }

    public ManagedSprite.ParameterWrapper GetParameterWrapperForChallengeItem(Sprite fallbackSprite = null)
    {
        if (currentChallenge == null || string.IsNullOrEmpty(currentChallenge.ChallengeItem))
        {
            return new ManagedSprite.ParameterWrapper(ManagedSprite.GetSafeFallback(fallbackSprite), ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
        }

        return ManagedSprite.GetParameterWrapper("KittyAdventures/ChallengeItems/" + currentChallenge.ChallengeItem, fallbackSprite);
    }

    /// <summary>
    /// Shows the challenge's info panel, once a challenge unless forced.
    /// </summary>
    public void IntroduceEvent(bool force)
    {
        if (currentChallenge == null)
        {
            return;
        }

        string introducedKey = prefsPrefix + "IntroducedEvent";
        if (!force && MKPlayerPrefs.GetInt(introducedKey, -1) == currentChallenge.Id)
        {
            return;
        }

        MKPlayerPrefs.SetInt(introducedKey, currentChallenge.Id);

        KittyAdventuresInfoPanel panel = Singleton<PanelManager>.Instance.GetPanel<KittyAdventuresInfoPanel>();
        if (panel != null)
        {
            panel.ShowWithAdventureEvent(currentChallenge);
        }
    }

    public void ServerQuery(ServerQueryCalls call)
    {
        if (IsKittyAdventuresDisabled)
        {
            return;
        }

        switch (call)
        {
            case ServerQueryCalls.ActiveEventsUpdate:
                MKEvents.GetActiveEvents(eventLookAheadHours, OnActiveEvents);
                break;
            case ServerQueryCalls.LeaderboardUpdate:
                UpdateLeaderboard();
                break;
        }
    }

    /// <summary>
    /// The first event with a leaderboard and a challenge item that has not ended becomes the
    /// current challenge; the same event keeps its loaded leaderboard.
    /// </summary>
    private void OnActiveEvents(List<MKEvent> events)
    {
        MKEvent challengeEvent = null;

        if (events != null)
        {
            foreach (MKEvent serverEvent in events)
            {
                if (serverEvent != null && serverEvent.HasLeaderboard && serverEvent.HasData(KittyAdventureEvent.ChallengeItemKey) && serverEvent.GetTimeRemaining() > TimeSpan.Zero)
                {
                    challengeEvent = serverEvent;
                    break;
                }
            }
        }

        if (challengeEvent == null)
        {
            currentChallenge = null;
            return;
        }

        if (currentChallenge == null || currentChallenge.Id != challengeEvent.id)
        {
            currentChallenge = new KittyAdventureEvent(challengeEvent);
            MKLog.Log("Kitty Adventures challenge: " + challengeEvent.name + " (" + currentChallenge.ChallengeItem + ")", "green");
        }

        UpdateLeaderboard();
    }

    private void UpdateLeaderboard()
    {
        KittyAdventureEvent challenge = currentChallenge;
        if (challenge == null || !challenge.ServerEvent.HasLeaderboard || !IsMKNetAvailable)
        {
            return;
        }

        MKLeaderboards.GetLeaderboard(challenge.LeaderboardId, delegate (List<MKLeaderboardRow> rows)
        {
            challenge.UpdateLeaderboard(rows);

            KittyAdventuresLeaderboardPanel panel = Singleton<PanelManager>.Instance.GetPanel<KittyAdventuresLeaderboardPanel>();
            if (rows != null && challenge == currentChallenge && panel != null && panel.gameObject.activeInHierarchy)
            {
                panel.PopulateItemsUsingEvent();
            }
        });
    }
}
