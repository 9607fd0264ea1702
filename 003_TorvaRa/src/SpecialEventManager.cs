/*
 * Decides which seasonal event is live and what the game may show or give for it, mostly through
 * static queries that read the scene instance's event list and themes. Event dates come from the
 * server config, requested on initialization; "started" and "complete" are stored as player pref
 * keys, where only the key's presence counts. CheckEvents is polled by callers: it first closes
 * out an ended event through the event ended panel, and only when there is none does it offer the
 * current event's introduction. The reward helpers filter the givers' rewards by giver type, giver
 * object and reward type, and wrap the items as cat, furniture or hat rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using TorvaRa.Networking;
using UnityEngine;

/// <summary>
/// Runs the seasonal special events: which event is current (dates from the server config), its
/// introduction, its rewards and its end. An event counts as started once the player has
/// completed its introduction moment, and as complete once its event ended panel was closed.
/// </summary>
public class SpecialEventManager : BetterSingleton<SpecialEventManager>
{
    /// <summary>
    /// Only Christmas is tested in this class, by CanShowGiftBoxProgressBar.
    /// </summary>
    public enum EventCategory
    {
        None,
        Halloween,
        Christmas,
        Easter
    }

    /// <summary>
    /// None is the wildcard value for the giverType filter of GetRewardsForGiver.
    /// </summary>
    public enum RewardGiverType
    {
        None,
        Exploration,
        Purchase
    }

    /// <summary>
    /// Suffixed with the event's Identifier. Only the key's presence is read, never its value.
    /// </summary>
    private const string completedPrefsKey = "Completed_SpecialEvent_";
    /// <summary>
    /// Suffixed with the event's AnyTimeMomentTrigger text. This class only tests for the key and
    /// never writes it.
    /// </summary>
    private const string introducedPrefsKey = "Completed_Moments_";

    /// <summary>
    /// When set, CurrentSpecialEvent returns null, which turns off every query built on it.
    /// </summary>
    [SerializeField]
    private bool disabled;

    /// <summary>
    /// Order matters: when dates overlap, the first active entry is the current event, and
    /// GetUncompletedEvent likewise takes the first ended one.
    /// </summary>
    [Header("Events")]
    [SerializeField]
    private List<SpecialEvent> specialEvents;

    /// <summary>
    /// Matched by asset name against each event's ThemeName.
    /// </summary>
    [Header("Themes")]
    [SerializeField]
    private List<SpecialEventTheme> themes;

    /// <summary>
    /// Guards RequestServerDates against overlapping config requests. It is cleared when the
    /// callback runs.
    /// </summary>
    private bool requestingServerDates;
    /// <summary>
    /// The introduction is offered once per session, so a player who skips it is not asked every
    /// frame.
    /// </summary>
    private SpecialEvent introductionOffered;

    #region Static API

    public static bool IsSpecialEventManagerDisabled
    {
        get
        {
            // Also true when InstanceIsNull, so static callers get a safe answer before the
            // manager exists.
            return InstanceIsNull || Instance.disabled;
        }
    }

    /// <summary>
    /// The first event whose dates include now; null while disabled.
    /// </summary>
    public static SpecialEvent CurrentSpecialEvent
    {
        get
        {
            if (IsSpecialEventManagerDisabled || Instance.specialEvents == null)
            {
                return null;
            }

            // Evaluated against DateTime.Now on every read, so the result changes as the clock
            // crosses an event's start or end.
            return Instance.specialEvents.FirstOrDefault(specialEvent => EventIsActive(specialEvent));
        }
    }

    public static bool CanGiveSpecialEventRewards
    {
        get
        {
            // Rewards need only an active event, not the level requirement or the introduction.
            return CurrentSpecialEvent != null;
        }
    }

    public static bool CanShowHouseDecorations
    {
        get
        {
            return CurrentSpecialEvent != null;
        }
    }

    public static bool CanShowSpecialEventCurrency
    {
        get
        {
            SpecialEvent specialEvent = CurrentSpecialEvent;
            // A null event fails at the first test.
            return SpecialEventHasReachedMinimumLevelRequirements(specialEvent) && IsSpecialEventStarted(specialEvent);
        }
    }

    /// <summary>
    /// The gift box bar belongs to the Christmas event.
    /// </summary>
    public static bool CanShowGiftBoxProgressBar
    {
        get
        {
            SpecialEvent specialEvent = CurrentSpecialEvent;
            // Evaluated first, so the category is read only after the currency check has passed.
            return CanShowSpecialEventCurrency && specialEvent.EventCategory == EventCategory.Christmas;
        }
    }

    public static bool SpecialEventHasReachedMinimumLevelRequirements(SpecialEvent specialEvent)
    {
        // Without a PlayerLevel instance no event qualifies, so every level-gated feature stays
        // hidden.
        if (specialEvent == null || BetterSingleton<PlayerLevel>.Instance == null)
        {
            return false;
        }

        // Inclusive: a level-5 player meets a MinimumLevel of 5.
        return BetterSingleton<PlayerLevel>.Instance.Level.Value >= specialEvent.MinimumLevel;
    }

    public static bool EventIsActive(SpecialEvent specialEvent)
    {
        return EventIsActive(specialEvent, DateTime.Now);
    }

    public static bool EventIsActive(SpecialEvent specialEvent, DateTime dateTime)
    {
        if (specialEvent == null)
        {
            return false;
        }

        // The start is inclusive and the end exclusive. At exactly EndDate the event is no longer
        // active, and GetUncompletedEvent's now >= EndDate test takes over.
        return dateTime >= specialEvent.StartDate && dateTime < specialEvent.EndDate;
    }

    public static TimeSpan SpecialEventTimeRemaining(SpecialEvent specialEvent)
    {
        return SpecialEventTimeRemaining(specialEvent, DateTime.Now);
    }

    /// <summary>
    /// Zero once the event has ended.
    /// </summary>
    public static TimeSpan SpecialEventTimeRemaining(SpecialEvent specialEvent, DateTime dateTime)
    {
        if (specialEvent == null)
        {
            return TimeSpan.Zero;
        }

        TimeSpan remaining = specialEvent.EndDate - dateTime;
        // If EndDate is 2 hours after dateTime, this gives 2:00:00. If it is 3 hours before, the
        // difference of -3:00:00 is clamped to zero.
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
    }

    public static bool IsSpecialEventStarted(SpecialEvent specialEvent)
    {
        if (specialEvent == null)
        {
            return false;
        }

        // Started means the key for this event's introduction moment exists, whatever its value.
        return MKPlayerPrefs.HasKey(introducedPrefsKey + specialEvent.AnyTimeMomentTrigger.ToString());
    }

    public static bool IsSpecialEventComplete(SpecialEvent specialEvent)
    {
        if (specialEvent == null)
        {
            return false;
        }

        return MKPlayerPrefs.HasKey(completedPrefsKey + specialEvent.Identifier);
    }

    /// <summary>
    /// Marks the event as done. Its candy has been converted to coins by then, so the candy and
    /// the candy store purchase count start again from zero for the next event.
    /// </summary>
    public static void CompleteSpecialEvent(SpecialEvent specialEvent)
    {
        if (specialEvent == null)
        {
            return;
        }

        // Completion is recorded even when no CandyManager instance exists; only the resets are
        // then skipped.
        MKPlayerPrefs.SetBool(completedPrefsKey + specialEvent.Identifier, true);

        if (Singleton<CandyManager>.Instance != null)
        {
            Singleton<CandyManager>.Instance.ResetCandyAmount();
            Singleton<CandyManager>.Instance.ResetItemsBoughtCount();
        }

        MKLog.Log("Special event completed: " + specialEvent.Identifier, "green");
    }

    public static SpecialEventTheme GetTheme(SpecialEvent specialEvent)
    {
        // Returns null when the event, the manager or the theme list is missing, so image callers
        // keep their current material.
        if (specialEvent == null || InstanceIsNull || Instance.themes == null)
        {
            return null;
        }

        // The first theme whose asset name equals ThemeName wins, so a duplicate name resolves to
        // the earliest theme in the list.
        return Instance.themes.FirstOrDefault(theme => theme != null && theme.name == specialEvent.ThemeName);
    }

    public static List<SpecialEventReward> GetPlayerRewardsFromRewardGivers(List<SpecialEventRewardGiver> rewardGivers)
    {
        // Same as GetRewardsForGiver with both filters left at their wildcard defaults.
        return GetRewardsForGiver(rewardGivers);
    }

    /// <summary>
    /// Rewards of the givers of the given type and giver object; None and null match any.
    /// </summary>
    public static List<SpecialEventReward> GetRewardsForGiver(List<SpecialEventRewardGiver> rewardGivers, RewardGiverType giverType = RewardGiverType.None, ScriptableObject rewardGiver = null)
    {
        // Always returns a new list, which is empty rather than null when the input is null or
        // nothing matches.
        List<SpecialEventReward> rewards = new List<SpecialEventReward>();

        if (rewardGivers == null)
        {
            return rewards;
        }

        foreach (SpecialEventRewardGiver giver in rewardGivers)
        {
            if (giver == null || giver.SpecialEventReward == null)
            {
                continue;
            }

            if (giverType != RewardGiverType.None && giver.Type != giverType)
            {
                continue;
            }

            // The giver object is compared by reference.
            if (rewardGiver != null && giver.RewardGiver != rewardGiver)
            {
                continue;
            }

            // A reward object listed under several givers is returned once, compared by reference.
            // For example, givers A(Exploration, r1), B(Purchase, r1) and C(Purchase, r2) yield
            // [r1, r2] with Purchase, and also [r1, r2] with None.
            if (!rewards.Contains(giver.SpecialEventReward))
            {
                rewards.Add(giver.SpecialEventReward);
            }
        }

        return rewards;
    }

    public static List<SpecialEventReward> GetRewardsOfType(List<SpecialEventReward> rewards, PlayerReward.Reward type)
    {
        if (rewards == null)
        {
            return new List<SpecialEventReward>();
        }

        // The type follows the item's class, so an item that is neither a kitty nor a hat counts
        // as furniture, and so does an empty item slot.
        return rewards.Where(reward => reward != null && reward.GetEventRewardType() == type).ToList();
    }

    public static List<SpecialEventReward> GetRewardsOfType(List<SpecialEventRewardGiver> rewardGivers, PlayerReward.Reward type, RewardGiverType giverType = RewardGiverType.None, ScriptableObject rewardGiver = null)
    {
        // Filters by giver first, then by type. For example, Cat with Exploration keeps only the
        // kitties given for exploring.
        return GetRewardsOfType(GetRewardsForGiver(rewardGivers, giverType, rewardGiver), type);
    }

    /// <summary>
    /// Keeps the rewards that can be handed out, those with an item.
    /// </summary>
    public static List<SpecialEventReward> ConvertFromSpecialEventRewards(List<SpecialEventReward> rewards)
    {
        if (rewards == null)
        {
            return new List<SpecialEventReward>();
        }

        // Drops the entries with an empty item slot and keeps the order of the rest.
        return rewards.Where(reward => reward != null && reward.RewardItem != null).ToList();
    }

    public static bool SpecialEventRewardWasCollected(SpecialEventReward reward)
    {
        // A null reward counts as not collected.
        return reward != null && SpecialEvent.RewardItemIsOwned(reward);
    }

    public static ManagedSprite.ParameterWrapper GetSpecialEventRewardSprite(SpecialEventReward reward)
    {
        // Cats use the KittyItem overload. Every other type is passed as a ShopItem; both calls
        // pass along SpriteManager.TransparentSprite.
        switch (reward.GetEventRewardType())
        {
            case PlayerReward.Reward.Cat:
                return ManagedSprite.GetParameterWrapper(reward.RewardItem as KittyItem, true, SpriteManager.TransparentSprite);
            default:
                return ManagedSprite.GetParameterWrapper(reward.RewardItem as ShopItem, true, SpriteManager.TransparentSprite);
        }
    }

    public static CatReward GenerateCatReward(SpecialEventReward reward)
    {
        // A missing reward or a non-kitty item yields null instead of a cat reward.
        KittyItem kittyItem = reward != null ? reward.RewardItem as KittyItem : null;
        if (kittyItem == null)
        {
            return null;
        }

        // Always a single cat with the SpecialEvent source, placed under the panel manager's
        // ScalarParent and carrying the configured chance.
        return new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, "SpecialEvent"), kittyItem, Singleton<PanelManager>.Instance.ScalarParent)
        {
            Chance = reward.Chance
        };
    }

    public static FurnitureReward GenerateFurnitureReward(SpecialEventReward reward)
    {
        ShopItem shopItem = reward != null ? reward.RewardItem as ShopItem : null;
        if (shopItem == null)
        {
            return null;
        }

        // Built like the cat reward: one item with the SpecialEvent source, the ScalarParent and
        // the reward's chance.
        return new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 1, "SpecialEvent"), shopItem, true)
        {
            Parent = Singleton<PanelManager>.Instance.ScalarParent,
            Chance = reward.Chance
        };
    }

    public static HatReward GenerateHatReward(SpecialEventReward reward)
    {
        ShopHatItem hatItem = reward != null ? reward.RewardItem as ShopHatItem : null;
        if (hatItem == null)
        {
            return null;
        }

        return new HatReward(new PlayerReward(PlayerReward.Reward.Hat, 1, "SpecialEvent"), hatItem, true)
        {
            Parent = Singleton<PanelManager>.Instance.ScalarParent,
            Chance = reward.Chance
        };
    }

    public static bool CanShowSpecialEventCatOffer(SpecialEvent specialEvent)
    {
        if (specialEvent == null || specialEvent.SpecialOfferPackageCat == null)
        {
            return false;
        }

        // The offer is hidden once the player owns the offered cat, matched by catId.
        if (BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(specialEvent.SpecialOfferPackageCat.Attributes.catId))
        {
            return false;
        }

        // This level gate comes from the IAP settings, not from the event's MinimumLevel.
        return BetterSingleton<PlayerLevel>.Instance.Level.Value >= PlayerDataManager.Instance.IAP.SpecialEventMinLevel;
    }

    #endregion

    protected override void Initialize()
    {
        // Dates are requested as soon as the manager initializes.
        RequestServerDates();
    }

    /// <summary>
    /// Reads every event's dates from the server config; one request at a time.
    /// </summary>
    public void RequestServerDates()
    {
        // A call made while a request is pending is dropped, not queued.
        if (requestingServerDates)
        {
            return;
        }

        requestingServerDates = true;
        MKConfig.GetConfig(delegate (MKConfig.ConfigData config)
        {
            // Cleared first, so a later call can request again even when the config or the event
            // list is missing.
            requestingServerDates = false;

            if (specialEvents == null || config == null)
            {
                return;
            }

            foreach (SpecialEvent specialEvent in specialEvents)
            {
                if (specialEvent != null)
                {
                    // Each event reads its own dates from the shared config.
                    specialEvent.UpdateWithServerDates(config);
                }
            }
        });
    }

    public bool CanShowSpecialEvents()
    {
        SpecialEvent specialEvent = CurrentSpecialEvent;
        // Same test as CanShowSpecialEventCurrency.
        return SpecialEventHasReachedMinimumLevelRequirements(specialEvent) && IsSpecialEventStarted(specialEvent);
    }

    public bool CanIntroduceSpecialEvent()
    {
        // Requires the level and the story state but not an unstarted event; CheckEvents checks
        // that separately.
        return SpecialEventHasReachedMinimumLevelRequirements(CurrentSpecialEvent) &&
            StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU();
    }

    /// <summary>
    /// An event the player took part in that has ended and whose end has not been shown yet.
    /// </summary>
    public SpecialEvent GetUncompletedEvent()
    {
        if (specialEvents == null)
        {
            return null;
        }

        // Read once, so every event is compared against the same instant.
        DateTime now = DateTime.Now;
        // For example, an event that was introduced, is not completed and ended yesterday is
        // returned. An event that was never introduced is skipped, so players who did not take
        // part never see its end panel.
        return specialEvents.FirstOrDefault(specialEvent =>
            specialEvent != null &&
            IsSpecialEventStarted(specialEvent) &&
            !IsSpecialEventComplete(specialEvent) &&
            now >= specialEvent.EndDate);
    }

    /// <summary>
    /// Shows the end of an ended event first, else offers the introduction of the current one.
    /// Returns true while the event ended panel is up or when a delegate took the frame.
    /// </summary>
    public bool CheckEvents(Func<SpecialEvent, bool> introduceEvent, Func<SpecialEvent, bool> eventEnded)
    {
        SpecialEvent uncompletedEvent = GetUncompletedEvent();
        if (uncompletedEvent != null)
        {
            EventEndedPanel eventEndedPanel = Singleton<PanelManager>.Instance.GetPanel<EventEndedPanel>();
            if (eventEndedPanel == null)
            {
                // Without the panel the end cannot be shown, and the introduction is not offered
                // during this call either.
                return false;
            }

            if (eventEndedPanel.gameObject.activeInHierarchy)
            {
                // Reports the frame as taken while the panel is still open, so nothing else is
                // shown over it.
                return true;
            }

            // The caller's delegate decides whether the end may be shown now. A null delegate or a
            // false answer leaves the event for a later call and skips the introduction.
            if (eventEnded != null && eventEnded(uncompletedEvent))
            {
                // Configured before Show, so the panel opens with this event's data.
                eventEndedPanel.Configure(uncompletedEvent);
                eventEndedPanel.Show();
                return true;
            }

            return false;
        }

        SpecialEvent currentEvent = CurrentSpecialEvent;
        // Nothing to offer when there is no current event, it has already started, its
        // introduction was offered this session, or the player does not qualify.
        if (currentEvent == null || IsSpecialEventStarted(currentEvent) || currentEvent == introductionOffered || !CanIntroduceSpecialEvent())
        {
            return false;
        }

        // Recorded before the delegate runs, so a declined introduction is not offered again while
        // this manager lives.
        introductionOffered = currentEvent;
        return introduceEvent != null && introduceEvent(currentEvent);
    }
}
