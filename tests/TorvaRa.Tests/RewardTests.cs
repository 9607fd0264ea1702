using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa.Networking;
using UnityEngine;
using Xunit;

namespace TorvaRa.Tests
{
    public class RewardTests : PlayerTest
    {
        public RewardTests()
        {
            // The user-data store keeps its key list in memory between players.
            TorvaRa.Networking.UserData.MKUserData.DeleteAll(true);
        }

        private static DailyReward Daily(PlayerReward.Reward reward, int amount)
        {
            return new DailyReward { reward = reward, amount = amount, identifier = string.Empty };
        }

        private static PlayerDataDailyRewards OneWeekCalendar()
        {
            return new PlayerDataDailyRewards
            {
                TotalDays = 7,
                weekOneRewards = new[]
                {
                    Daily(PlayerReward.Reward.Coins, 100), Daily(PlayerReward.Reward.Gems, 5), Daily(PlayerReward.Reward.Coins, 300),
                    Daily(PlayerReward.Reward.Coins, 400), Daily(PlayerReward.Reward.Gems, 10), Daily(PlayerReward.Reward.Coins, 600),
                    Daily(PlayerReward.Reward.Gems, 20)
                },
                MinCoins = 50, MaxCoins = 60, MinGems = 1, MaxGems = 2, MinTreats = 1, MaxTreats = 1
            };
        }

        // Job: daily rewards. A day after the last check the daily rewards step shows the calendar;
        // collecting grants the day's reward and moves the calendar to the next day.
        [Fact]
        public void DailyRewardOfTheDayIsGrantedAndTheCalendarMovesOn()
        {
            RewardHouse scene = new RewardHouse();
            scene.Data.DailyRewards = OneWeekCalendar();
            DailyRewardsPanel panel = scene.AddPanel<DailyRewardsPanel>();
            DataController.Instance.DailyRewardLastCheckDate.Value = DateTime.Now.AddHours(-30);
            DataController.Instance.DailyRewardCurrentDay.Value = 1;

            scene.House.StateMachine.ChangeState(new DailyRewardsState());
            Assert.Equal(PanelManager.PanelState.ON, panel.PanelState);
            panel.OnCollect();

            Assert.Equal(5, RewardHouse.Gems);
            Assert.Equal(2, DataController.Instance.DailyRewardCurrentDay.Value);
            Assert.Empty(scene.Pending.PendingItems);
            Assert.True(scene.House.StateMachine.IsState(typeof(SpecialOfferState)));
            Assert.True(StandInPlayer.RunUntil(() => panel.PanelState == PanelManager.PanelState.OFF, 3));

            // The same day the calendar is not shown again.
            scene.House.StateMachine.ChangeState(new DailyRewardsState());
            Assert.Equal(PanelManager.PanelState.OFF, panel.PanelState);
        }

        // Past the configured calendar every week is generated once: coins, gems or treats on the
        // weekdays within their ranges and a random cat on the seventh day; the week stays the same
        // until the next one starts.
        [Fact]
        public void TheLastDayOfTheCalendarLeadsIntoGeneratedWeeks()
        {
            RewardHouse scene = new RewardHouse();
            scene.Data.DailyRewards = OneWeekCalendar();
            RewardScene.Add<DailyRewardsManager>();
            DailyRewardsPanel panel = scene.AddPanel<DailyRewardsPanel>();
            DataController.Instance.DailyRewardLastCheckDate.Value = DateTime.Now.AddHours(-25);
            DataController.Instance.DailyRewardCurrentDay.Value = 6;

            scene.House.StateMachine.ChangeState(new DailyRewardsState());
            panel.OnCollect();
            DailyReward[] week = scene.Data.DailyRewards.GetRewardsForDay(DataController.Instance.DailyRewardCurrentDay.Value);

            Assert.Equal(20, RewardHouse.Gems);
            Assert.Equal(7, DataController.Instance.DailyRewardCurrentDay.Value);
            Assert.Equal(7, week.Length);
            Assert.All(week.Take(6), day => Assert.True(
                (day.reward == PlayerReward.Reward.Coins && day.amount >= 50 && day.amount <= 60) ||
                (day.reward == PlayerReward.Reward.Gems && day.amount >= 1 && day.amount <= 2)));
            Assert.True(week[6].reward == PlayerReward.Reward.Cat && week[6].isRandom);
            Assert.Equal(week, scene.Data.DailyRewards.GetRewardsForDay(12));
        }

        // Job: passive and yard rewards. Hours away later, each renovated room has coins to collect
        // and each yard tree drops a reward; both are handed out and the start moves on.
        [Fact]
        public void RewardsAccruedWhileAwayAreCollected()
        {
            MKPlayerPrefs.SetDate("PassiveRewardsManager_CollectionDate", DateTime.Now.AddHours(-5));
            RewardHouse scene = new RewardHouse();
            scene.Data.PassiveRewards = new PlayerDataPassiveRewards { CooldownHours = 4, MinCoins = 50, MaxCoins = 50 };
            scene.Data.YardRewards = new PlayerDataYardRewards { YardHardwareChance = 0, YardCoinChance = 1, YardCoinMinRange = 10, YardCoinMaxRange = 11 };
            scene.AddRenovatedRoom("R01");
            scene.AddRenovatedRoom("R02");
            RewardScene.Add<PassiveRewardsManager>();
            TreeRewardsManager trees = RewardScene.Add<TreeRewardsManager>(setup: manager =>
                RewardScene.Set(manager, "trees", new List<Transform> { new GameObject("Oak").transform, new GameObject("Apple").transform }));

            scene.House.StateMachine.ChangeState(new PassiveRewardsState());
            Assert.True(scene.House.IsCollectingPassiveRewards || scene.House.ShowPassiveRewards);
            Assert.True(scene.RunStatesUntil(typeof(SpecialOfferState)));
            Assert.Equal(100, RewardHouse.Coins);
            Assert.Empty(scene.Pending.PendingItems);

            Assert.True(trees.CanPresentTreeRewards());
            trees.GenerateYardRewards();
            Assert.Equal(120, RewardHouse.Coins);
            Assert.False(trees.CanPresentTreeRewards());

            // Collected: nothing more until the cooldown has run out again.
            Assert.False(PassiveRewardsManager.Instance.CanPresentPassiveRewards());
        }

        // Job: pending rewards. A prize recorded as pending (shown but not collected before the
        // game closed) is granted once by the pending rewards step of the next start.
        [Fact]
        public void APendingRewardIsProcessedOnce()
        {
            RewardHouse scene = new RewardHouse();
            GemReward prize = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, 7, "LuckySpin"));
            prize.SetPendingRewardInfo("Gems", 7);
            scene.Pending.AddPendingItem(prize.UniqueIdentifier, prize.RewardIdentifier, prize.RewardAmount, PendingManager.PendingType.LuckySpin, prize.GetRewardType());
            MKPlayerPrefs.SetBool("ShopCurrencyPanel_HasShownXPDoublerOffer", true);

            Assert.True(scene.Pending.LoadPendingItems());
            scene.House.StateMachine.ChangeState(new ProcessPendingRewardsState());
            scene.House.StateMachine.Update();
            scene.House.StateMachine.Update();

            Assert.Equal(7, RewardHouse.Gems);
            Assert.True(scene.House.StateMachine.IsState(typeof(GameState)));
            scene.Pending.LoadPendingItems();
            Assert.Empty(scene.Pending.PendingItems);
        }

        // A pending prize that can no longer be made (its hardware was removed) is kept for later,
        // and the start moves on past the pending rewards step.
        [Fact]
        public void APendingRewardThatCannotBeMadeDoesNotHoldUpTheStart()
        {
            RewardHouse scene = new RewardHouse();
            RewardScene.Add<HardwareManager>();
            scene.Pending.AddPendingItem("LuckySpin_1", "retired-hardware", 2, PendingManager.PendingType.LuckySpin, PlayerReward.Reward.Hardware);
            MKPlayerPrefs.SetBool("ShopCurrencyPanel_HasShownXPDoublerOffer", true);

            scene.House.StateMachine.ChangeState(new ProcessPendingRewardsState());

            Assert.True(scene.RunStatesUntil(typeof(GameState)));
            Assert.Single(scene.Pending.PendingItems);
        }

        // Job: local notifications. For a player who opted in, the daily rewards calendar schedules
        // its "ready" reminder a day after the check, once however often it shows; switching
        // notifications off cancels what was scheduled.
        [Fact]
        public void ARewardReminderIsScheduledOnceAndCancelledWhenSwitchedOff()
        {
            MKPlayerPrefs.SetBool("Notifications_Active", true);
            RewardHouse scene = new RewardHouse();
            scene.Data.DailyRewards = OneWeekCalendar();
            DailyRewardsPanel panel = scene.AddPanel<DailyRewardsPanel>();
            UTNotifications.Manager notifications = UTNotifications.Manager.Instance;

            scene.Panels.ShowPanel(typeof(DailyRewardsPanel));
            panel.Hide();
            scene.Panels.ShowPanel(typeof(DailyRewardsPanel));

            UTNotifications.ScheduledNotification reminder = Assert.Single(notifications.ScheduledNotifications);
            Assert.Equal((int)NotificationID.DailyRewardsReady, reminder.Id);
            Assert.Equal(DataController.Instance.DailyRewardLastCheckDate.Value.AddDays(1), reminder.TriggerDateTime);

            Notifications.Instance.DeactivateNotifications();
            panel.SetDailyRewardsNotification();

            Assert.Empty(notifications.ScheduledNotifications);
            Assert.Contains((int)NotificationID.DailyRewardsReady, notifications.CancelledNotificationIds);
            Assert.False(Notifications.Instance.IsActive);
        }

        // A claimed gift box adds its ribbons, coins and gems. The box of a rank comes from its
        // reward tier; a player who never scored in the challenge gets the participation box.
        [Fact]
        public void AGiftBoxGivesItsContentsAndNonPlayersGetTheParticipationBox()
        {
            RewardHouse scene = new RewardHouse();
            GiftBoxRevealPanel panel = scene.AddPanel<GiftBoxRevealPanel>();
            RewardScene.Set(panel, "presentSprites", new Sprite[4]);
            KittyAdventuresGiftBox first = new KittyAdventuresGiftBox(50, 1000, 20), participation = new KittyAdventuresGiftBox(5, 100, 0);
            KittyAdventuresManager adventures = RewardScene.Add<KittyAdventuresManager>(setup: manager =>
            {
                RewardScene.Set(manager, "rewardTiers", new List<KittyAdventuresManager.RewardTier> { new KittyAdventuresManager.RewardTier { minimumRank = 1, maximumRank = 3, giftBox = new[] { first } } });
                RewardScene.Set(manager, "defaultRewardTier", new KittyAdventuresManager.RewardTier { giftBox = new[] { participation } });
            });

            Assert.Same(first, KittyAdventuresManager.GetGiftBoxForRank(2));
            Assert.Same(participation, KittyAdventuresManager.GetGiftBoxForRank(4));
            panel.ConfigureWithGiftBoxType(KittyAdventuresManager.GetGiftBoxForRank(2), GiftBoxRevealPanel.GiftBoxType.Large);
            panel.OnGiftClaimed();

            Assert.Equal(5, adventures.RibbonAmount.Value);
            Assert.Equal(100, RewardHouse.Coins);
            Assert.Equal(0, RewardHouse.Gems);
            Assert.Equal(PanelManager.PanelState.OFF, panel.PanelState);

            panel.ConfigureWithFacebookFirstLoginGiftbox(new KittyAdventuresGiftBox(0, 7500, 0), GiftBoxRevealPanel.GiftBoxType.Small);
            panel.OnGiftClaimed();
            Assert.Equal(7600, RewardHouse.Coins);
        }

        // Tapping a gift box with a hat lists the hat among its contents, also for a player who
        // owns no hats yet.
        [Fact]
        public void TappingAGiftBoxListsItsHatForAPlayerWithoutHats()
        {
            RewardHouse scene = new RewardHouse();
            GiftBoxRevealPanel panel = scene.AddPanel<GiftBoxRevealPanel>();
            RewardScene.Set(panel, "presentSprites", new Sprite[4]);
            RewardScene.Add<HatManager>(setup: hats => RewardScene.Set(hats, "hatItems", new List<ShopHatItem> { ScriptableObject.CreateInstance<ShopHatItem>() }));
            KittyAdventuresGiftBox box = new KittyAdventuresGiftBox(0, 100, 0);
            RewardScene.Set(box, "hats", true);

            panel.ConfigureWithFacebookFirstLoginGiftbox(box, GiftBoxRevealPanel.GiftBoxType.Small);
            panel.OnGiftTapped();

            Assert.Equal(2, RewardScene.Get<Transform>(panel, "rewardsContainer").childCount);
        }

        private static PlayerDataLuckySpin LuckySpinTuning()
        {
            return new PlayerDataLuckySpin
            {
                GemCost = new[] { 0, 10, 20, 30 },
                MaxSpinCount = 3,
                SpinCountCooldown = 24,
                ChanceSpecial = 0,
                MinCoins = 100, MaxCoins = 100, MinGems = 3, MaxGems = 3,
                MinHardware = 1, MaxHardware = 1, MinTreats = 1, MaxTreats = 1
            };
        }

        private static LuckySpinPanel LuckySpinScene(RewardHouse scene)
        {
            scene.Data.LuckySpin = LuckySpinTuning();
            RewardScene.Add<LuckySpinManager>();
            LuckySpinPanel panel = scene.AddPanel<LuckySpinPanel>();
            LuckySpin wheel = RewardScene.Attach<LuckySpin>(RewardScene.Get<UnityEngine.UI.Image>(panel, "wheel").gameObject);
            RewardScene.Set(wheel, "animationCurves", new List<AnimationCurve> { new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)) });
            return panel;
        }

        // Job: lucky spin. The first spin of the day is free and the wheel's slot is granted on
        // collect; a second spin that day costs gems, and is refused without them.
        [Fact]
        public void TheFreeDailySpinGrantsItsSlotAndTheNextSpinCostsGems()
        {
            RewardHouse scene = new RewardHouse();
            LuckySpinPanel panel = LuckySpinScene(scene);
            KittyButton spinButton = RewardScene.Get<KittyButton>(panel, "spinButton");
            scene.Panels.ShowPanel(typeof(LuckySpinPanel), false);

            panel.OnSpin();
            Assert.True(StandInPlayer.RunUntil(() => scene.Pending.PendingItems.Count == 1, 8));
            Assert.Equal(PendingManager.PendingType.LuckySpin, scene.Pending.PendingItems[0].rewardSource);
            panel.OnCollectRewards();
            Assert.True(StandInPlayer.RunUntil(() => spinButton.Interactable, 3));

            Assert.Equal(100, RewardHouse.Coins);
            Assert.Empty(scene.Pending.PendingItems);
            Assert.Equal(1, LuckySpinManager.Instance.SpinCount.Value);

            panel.OnSpin();
            Assert.Equal(1, LuckySpinManager.Instance.SpinCount.Value);

            PlayerCurrency.Instance.AddGems(15, PlayerCurrency.CurrencyTypes.Soft, "Test");
            panel.OnSpin();
            Assert.Equal(5, RewardHouse.Gems);
            Assert.Equal(2, LuckySpinManager.Instance.SpinCount.Value);
        }

        // A slot whose prize cannot be made hands the wheel back: the panel can be closed, and the
        // next spin is priced and can be taken.
        [Fact]
        public void ASpinOnAPrizeThatCannotBeMadeLeavesTheWheelReadyForTheNextSpin()
        {
            RewardHouse scene = new RewardHouse();
            LuckySpinPanel panel = LuckySpinScene(scene);
            RewardScene.Add<HardwareManager>();
            scene.Panels.ShowPanel(typeof(LuckySpinPanel), false);
            List<LuckySpinManager.LuckySpinReward> slots = LuckySpinManager.Instance.Rewards;
            for (int i = 0; i < slots.Count; i++)
            {
                slots[i] = new LuckySpinManager.LuckySpinReward { type = LuckySpinManager.LuckySpinRewardType.Hardware, identifier = "retired-hardware", amount = 1 };
            }

            panel.OnSpin();
            Assert.True(StandInPlayer.RunUntil(() => RewardScene.Get<KittyButton>(panel, "closeButton").Interactable, 8));
            Assert.Equal("10", RewardScene.Get<TMPro.TextMeshProUGUI>(panel, "spinAmount").text);

            PlayerCurrency.Instance.AddGems(10, PlayerCurrency.CurrencyTypes.Soft, "Test");
            panel.OnSpin();
            Assert.Equal(2, LuckySpinManager.Instance.SpinCount.Value);
        }

        // The spin count starts again, making the next spin free, once the cooldown has run out
        // since the first spin of the day.
        [Fact]
        public void TheSpinCountStartsAgainAfterTheCooldown()
        {
            RewardHouse scene = new RewardHouse();
            scene.Data.LuckySpin = LuckySpinTuning();
            LuckySpinManager manager = RewardScene.Add<LuckySpinManager>();
            manager.SpinCount.Value = 2;

            manager.LastSpinDate.Value = DateTime.Now.AddHours(-23);
            manager.CheckForFreeSpin();
            Assert.Equal(2, manager.SpinCount.Value);
            Assert.Equal(20, scene.Data.LuckySpin.GetGemCost(manager.SpinCount));

            manager.LastSpinDate.Value = DateTime.Now.AddHours(-25);
            manager.CheckForFreeSpin();
            Assert.Equal(0, manager.SpinCount.Value);
            Assert.Equal(0, scene.Data.LuckySpin.GetGemCost(manager.SpinCount));
        }
    }

    public class RewardServerTests : GameServerTest
    {
        public RewardServerTests()
        {
            TorvaRa.Networking.UserData.MKUserData.DeleteAll(true);
        }

        // Job: Kitty Adventures. The challenge is the live event with a challenge item (the server's
        // other events, one with the same leaderboard, are not challenges); challenge items found
        // are submitted as the player's score, and the leaderboard shows the rows highest first.
        [Fact]
        public void AKittyAdventuresChallengeScoresOnTheServerLeaderboard()
        {
            Backend.Events.Add(new GameServer.EventDefinition
            {
                id = 30, name = "Sock Hunt", startOffsetHours = -1, endOffsetHours = 48, leaderboardId = 1,
                data = new Newtonsoft.Json.Linq.JObject { { "challengeItem", "Sock" } }
            });
            TorvaRa.Networking.UserIdentification.MKUser me = LogIn();
            OtherPlayer rival = OtherPlayer.Join(server);
            rival.Send("leaderboard", new TorvaRa.Networking.Leaderboard.MKRequestLeaderboard { action = TorvaRa.Networking.Leaderboard.LeaderboardRequestType.SubmitScore, leaderboardId = 1, score = 9, associatedEventId = 30 });
            RewardHouse scene = new RewardHouse();
            RewardScene.Add<PlayerManager>();
            RewardScene.Add<KittyManager>();
            RewardScene.Add<PlayerKitties>();
            KittyAdventuresLeaderboardPanel panel = scene.AddPanel<KittyAdventuresLeaderboardPanel>();
            RewardScene.Set(panel, "collectables", new Sprite[4]);
            Transform rows = RewardScene.Get<Transform>(panel, "scrollContent");
            RewardScene.Add<KittyAdventuresManager>();

            Wait(() => KittyAdventuresManager.CurrentChallenge != null);
            Assert.Equal(30, KittyAdventuresManager.CurrentChallenge.Id);
            Assert.Equal("Sock", KittyAdventuresManager.CurrentChallenge.ChallengeItem);
            Assert.True(KittyAdventuresManager.CanGiveChallengeRewards);
            new ChallengeItemReward(new PlayerReward(PlayerReward.Reward.ChallengeItem, 5, "Exploration"), 5).ApplyReward();
            new ChallengeItemReward(new PlayerReward(PlayerReward.Reward.ChallengeItem, 7, "Exploration"), 7).ApplyReward();
            Wait(() => KittyAdventuresManager.Instance.ChallengeFirstScoreSubmitted && KittyAdventuresManager.CurrentChallenge.CurrentLeaderboard().Any(row => row.score == 12));

            panel.ShowWithAdventureEvent(KittyAdventuresManager.CurrentChallenge);
            Wait(() => rows.childCount == 2);

            Assert.Equal(12, KittyAdventuresManager.Instance.GetChallengeItemCount());
            Assert.Equal(new long[] { 12, 9 }, KittyAdventuresManager.CurrentChallenge.CurrentLeaderboard().Select(row => row.score));
            Assert.Equal(1, KittyAdventuresManager.Instance.GetCurrentLeaderboardRank(false));
            Assert.Equal(new[] { "12", "9" }, Enumerable.Range(0, rows.childCount).Select(i => RewardScene.Get<TMPro.TextMeshProUGUI>(rows.GetChild(i).GetComponent<KittyAdventuresCell>(), "collectionCount").text));
            Assert.Equal(12, Backend.Leaderboards[1].scores[me.userId]);
        }

        /// <summary>
        /// A special event asset as the scene holds it; its serialized dates lie in the past, so
        /// only the server's dates can make it run.
        /// </summary>
        private static SpecialEvent Halloween()
        {
            SpecialEvent halloween = ScriptableObject.CreateInstance<SpecialEvent>();
            halloween.name = "Halloween";
            JsonUtility.FromJsonOverwrite("{\"identifier\":\"Halloween2025\",\"eventCategory\":1,\"startDate\":\"2000-01-01\",\"endDate\":\"2000-01-02\",\"minimumLevel\":1," +
                "\"anyTimeMomentTrigger\":" + (int)StoryMomentManager.AnytimeMomentTriggers.Halloween + "}", halloween);
            RewardScene.Set(halloween, "specialRewardGivers", new List<SpecialEventRewardGiver>());
            return halloween;
        }

        private void ServerEventDates(string name, DateTime start, DateTime end)
        {
            Backend.ConfigValues[name + "_EventStartDate"] = start.ToString("s");
            Backend.ConfigValues[name + "_EventEndDate"] = end.ToString("s");
            Backend.ConfigVersion = Environment.TickCount & 0xffff;
        }

        // Job: seasonal events. The event runs on the dates of the server's config; candy found in
        // it is converted to coins when the event-ended panel closes the event.
        [Fact]
        public void ASeasonalEventRunsOnTheServerDatesAndItsCandyIsConverted()
        {
            ServerEventDates("Halloween", DateTime.Now.AddDays(-1), DateTime.Now.AddSeconds(4));
            RewardHouse scene = new RewardHouse();
            scene.Data.Candy = new PlayerDataCandy { CoinConversionRate = 3 };
            RewardScene.Add<CandyManager>();
            scene.AddPanel<CandyStorePanel>();
            EventEndedPanel endedPanel = scene.AddPanel<EventEndedPanel>();
            CandyConversion conversion = RewardScene.Attach<CandyConversion>(RewardScene.Get<Transform>(endedPanel, "candyConversion").gameObject);
            conversion.gameObject.SetActive(false);
            SpecialEvent halloween = Halloween();
            RewardScene.Add<SpecialEventManager>(setup: manager => RewardScene.Set(manager, "specialEvents", new List<SpecialEvent> { halloween }));

            Wait(() => SpecialEventManager.CurrentSpecialEvent == halloween);
            MKPlayerPrefs.SetBool("Completed_Moments_Halloween", true);
            new CandyReward(new PlayerReward(PlayerReward.Reward.Candy, 40, "Exploration"), 40).ApplyReward();
            Assert.Equal(40, CandyManager.Instance.CandyAmount.Value);

            Wait(() => SpecialEventManager.Instance.GetUncompletedEvent() == halloween);
            Assert.Null(SpecialEventManager.CurrentSpecialEvent);
            // Candy that arrives after the event has ended is not kept.
            new CandyReward(new PlayerReward(PlayerReward.Reward.Candy, 10, "Exploration"), 10).ApplyReward();
            Assert.Equal(40, CandyManager.Instance.CandyAmount.Value);
            Assert.True(SpecialEventManager.Instance.CheckEvents(e => true, e => true));
            Assert.Equal(PanelManager.PanelState.ON, endedPanel.PanelState);
            endedPanel.OnGo();
            Wait(() => RewardScene.Get<KittyButton>(endedPanel, "goButton").Interactable);
            endedPanel.OnGo();
            Wait(() => conversion.gameObject.activeInHierarchy);
            conversion.UpdateCandyAmount();
            conversion.UpdateCoinAmount();
            Wait(() => endedPanel.PanelState == PanelManager.PanelState.OFF);

            Assert.Equal(120, RewardHouse.Coins);
            Assert.Equal(0, CandyManager.Instance.CandyAmount.Value);
            Assert.True(halloween.IsComplete());
            Assert.Null(SpecialEventManager.Instance.GetUncompletedEvent());
        }
    }
}
