/*
 * Tests Home's player data end to end with a live game server: earning and spending currency,
 * levelling, saving to the server, loading on a second phone, resolving save conflicts, and the
 * data reset. Most tests load the Home scene first, because the currency and level singletons live
 * there. Server tests install the game's AutoConflictResolver, save through SaveAndWait, and may
 * use OtherPlayer to write as the same user from another device, before reading the server's
 * stored UserRecord through Backend.
 */
using System;
using System.Collections.Generic;
using GameServer;
using TorvaRa.Networking;
using TorvaRa.Networking.UserData;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TorvaRa.Tests
{
    /// <summary>
    /// The player's data in Home: currencies, levels, the save to the server and back, save
    /// conflicts and the data reset.
    /// </summary>
    public class PlayerDataTests : GameServerTest
    {
        private readonly CoreScene scene = new CoreScene();

        private void LoadHome()
        {
            scene.RegisterScenes();
            SceneManager.LoadScene(Utils.Scenes.Home);
            // The wait also requires a PlayerLevel, so the scene's objects exist before a test
            // touches PlayerLevel.Instance or PlayerCurrency.Instance.
            Wait(() => SceneManager.GetActiveScene().name == Utils.Scenes.Home && UnityEngine.Object.FindObjectOfType<PlayerLevel>() != null);
        }

        /// <summary>
        /// The resolver ServerSaveUtil hooks for an online session.
        /// </summary>
        private static void UseGameResolver()
        {
            // A resolver is created only if none exists yet, and its introFTUVersionNumber field
            // is set to 1. After that the Instance is hooked into MKUserData.
            if (UnityEngine.Object.FindObjectOfType<AutoConflictResolver>() == null)
            {
                CoreScene.Set(new GameObject("AutoConflictResolver").AddComponent<AutoConflictResolver>(), "introFTUVersionNumber", 1);
            }
            MKUserData.conflictResolver = AutoConflictResolver.Instance.HandleConflict;
        }

        private static bool SaveAndWait()
        {
            bool? saved = null;
            SuccessFailDelegate onSave = ok => saved = ok;
            // The handler is added before the save starts so its result cannot be missed. The wait
            // also needs the Idle state, so no sync is still running when the test moves on.
            MKUserData.onServerSaveComplete += onSave;
            MKUserData.SaveToServer();
            Wait(() => saved != null && MKUserData.CurrentState == MKUserData.State.Idle);
            // Removed so later saves in the same test do not write to this local.
            MKUserData.onServerSaveComplete -= onSave;
            return saved.Value;
        }

        /// <summary>
        /// The same player saving from a second phone.
        /// </summary>
        private void SaveFromOtherPhone(MKUser user, int clientVersion, int level, int xp, int coins)
        {
            MKRequestUserDataChanges changes = new MKRequestUserDataChanges { clientVersion = clientVersion };
            // ClearAll runs before the values are set, so the request carries only these four
            // keys, stamped as coming from "other-phone".
            changes.ClearAll();
            changes.changes.SetInt("PlayerManager_Level", level);
            changes.changes.SetInt("PlayerManager_XP", xp);
            changes.changes.SetInt("PlayerCurrency_Coins", coins);
            changes.changes.SetString(MKUserData.LAST_SAVE_DEVICE_ID, "other-phone");
            new OtherPlayer(server, user).Send("userdata", changes);
        }

        #region Currency
        [Fact]
        public void CoinsAndGemsAreEarnedAndSpent()
        {
            LoadHome();
            PlayerCurrency wallet = PlayerCurrency.Instance;
            int coinChanges = 0;
            // Counts the coin change events only; the gem calls are not counted.
            wallet.onCoinChange += coins => coinChanges++;

            wallet.AddCoins(500, PlayerCurrency.CurrencyTypes.Soft, "QuestReward");
            wallet.AddGems(20, PlayerCurrency.CurrencyTypes.Premium, "QuestReward");
            bool spentCoins = wallet.SpendCoins(120, PlayerCurrency.SpendTypes.Furniture, "Sofa", "Furniture");
            bool spentGems = wallet.SpendGems(5, "Skip", "Quest");

            Assert.True(spentCoins);
            Assert.True(spentGems);
            // 500 earned minus 120 spent leaves 380 coins; 20 minus 5 leaves 15 gems. Both are
            // also readable through MKPlayerPrefs and MKUserData under their keys.
            Assert.Equal(380, wallet.Coins.Value);
            Assert.Equal(15, wallet.Gems.Value);
            Assert.Equal(380, MKPlayerPrefs.GetInt("PlayerCurrency_Coins"));
            Assert.Equal(15, MKUserData.GetInt("PlayerCurrency_Gems"));
            // One event for the add and one for the spend.
            Assert.Equal(2, coinChanges);
        }

        [Fact]
        public void SpendingMoreThanTheBalanceIsRefused()
        {
            LoadHome();
            PlayerCurrency wallet = PlayerCurrency.Instance;
            wallet.AddCoins(50, PlayerCurrency.CurrencyTypes.Soft, "Debug");
            wallet.AddGems(3, PlayerCurrency.CurrencyTypes.Premium, "Debug");

            // 51 against a balance of 50, and 4 against 3, are refused and leave both balances
            // unchanged. A spend equal to the balance (3 gems) is allowed.
            Assert.False(wallet.SpendCoins(51, PlayerCurrency.SpendTypes.Lures));
            Assert.False(wallet.SpendGems(4));
            Assert.False(wallet.CanSpendCoins(51));
            Assert.True(wallet.CanSpendGems(3));
            Assert.Equal(50, wallet.Coins.Value);
            Assert.Equal(3, wallet.Gems.Value);
        }

        [Fact]
        public void ShopCostsAreTakenOnlyWhenAffordable()
        {
            LoadHome();
            PlayerCurrency wallet = PlayerCurrency.Instance;
            wallet.AddGems(10, PlayerCurrency.CurrencyTypes.Premium, "Debug");
            // A gem cost of 10 against exactly 10 gems: the first removal empties the balance, so
            // the second is refused.
            ShopItemCost tenGems = CoreScene.Set(new ShopItemCost(), "costType", ShopItemCost.CostTypes.Gem);
            CoreScene.Set(tenGems, "costAmount", 10);

            Assert.True(wallet.RemoveCurrency(tenGems));
            Assert.False(wallet.RemoveCurrency(tenGems));
            Assert.Equal(0, wallet.Gems.Value);
        }
        #endregion

        #region Level
        [Fact]
        public void EnoughXPRaisesTheLevelAndCarriesTheRestOver()
        {
            LoadHome();
            PlayerLevel level = PlayerLevel.Instance;

            level.AddXP(60, PlayerLevel.XPSources.QuestReward);
            Assert.Equal(1, level.Level.Value);
            Assert.Equal(60, level.XP.Value);

            // 60 + 70 = 130 XP. The player reaches level 2 with 30 left over, so 100 XP takes
            // level 1 to level 2 here. No level-up panel is expected to be marked shown.
            level.AddXP(70, PlayerLevel.XPSources.FurnitureInteraction);

            Assert.Equal(2, level.Level.Value);
            Assert.Equal(30, level.XP.Value);
            Assert.False(level.LevelUpPanelShown);
            Assert.Equal(2, MKPlayerPrefs.GetInt("PlayerManager_Level"));
            Assert.Equal(30, MKPlayerPrefs.GetInt("PlayerManager_XP"));
        }

        [Fact]
        public void LockedXPStopsOnePointShortOfTheNextLevel()
        {
            LoadHome();
            LockdownManager.Instance.LockXP = true;
            PlayerLevel level = PlayerLevel.Instance;

            // With XP locked, 250 is held at 99, one point short of the 100 needed.
            level.AddXP(250, PlayerLevel.XPSources.QuestReward);
            Assert.Equal(1, level.Level.Value);
            Assert.Equal(99, level.XP.Value);

            // The last argument lets this one point through the lock: 99 + 1 reaches 100, and the
            // player rises to level 2 with 0 XP.
            level.AddXP(1, PlayerLevel.XPSources.TutorialForceLevelUp, true);
            Assert.Equal(2, level.Level.Value);
            Assert.Equal(0, level.XP.Value);
        }

        [Fact]
        public void TheLastLevelTakesNoMoreLevels()
        {
            LoadHome();
            PlayerLevel level = PlayerLevel.Instance;
            level.Level.Value = level.MaxLevel;

            level.AddXP(1000, PlayerLevel.XPSources.Debug);

            // The level stays at MaxLevel, expected to be 3 here, and all 1000 XP simply pile up.
            Assert.Equal(3, level.Level.Value);
            Assert.Equal(1000, level.XP.Value);
        }
        #endregion

        #region Save and load
        [Fact]
        public void ProgressIsSavedToTheServerAndLoadedBackOnAnotherPhone()
        {
            UseGameResolver();
            MKUser user = LogIn();
            LoadHome();
            // Sets the intro flag before the save, so it is part of the saved data.
            MKPlayerPrefs.SetBool("Completed_Moment_Groups_IntroFTU", true);
            PlayerCurrency.Instance.AddCoins(750, PlayerCurrency.CurrencyTypes.Soft, "Debug");
            PlayerLevel.Instance.Level.Value = 2;

            Assert.True(SaveAndWait());
            UserRecord record = Backend.FindUser(user.userId);
            // The server stores integers as longs, so the expected values are written as long
            // literals.
            Assert.Equal(750L, record.data.integers["PlayerCurrency_Coins"]);
            Assert.Equal(2L, record.data.integers["PlayerManager_Level"]);

            // Another phone of the same player: nothing saved there but the user's id, and a data
            // version that has never synced, as on a first start.
            UnityEngine.Object.Destroy(PlayerManager.Instance.gameObject);
            // Everything local is wiped, then only the user id is put back. A data version of -1
            // means this phone has never synced, and with no resolver hooked the load is not
            // treated as a conflict.
            MKUserData.DeleteAll(true);
            PlayerPrefs.SetString("MKNet_UserID", user.userId);
            PlayerPrefs.SetInt("MKUserData_DataVersion", -1);
            MKUserData.conflictResolver = null;
            StandInPlayer.Frame();
            bool? loaded = null;
            // The recovery check is hooked before MKUserID.Initialize starts the login, so its
            // result is seen. The wait then also needs Home to be reloaded with its currency
            // object.
            AutoConflictResolver.Instance.RunDataRecoveryCheck(ok => loaded = ok);
            MKUserID.Initialize(MKUserID.InitMode.RecoverOrCreateNew, null);
            Wait(() => loaded != null && MKUserData.CurrentState == MKUserData.State.Idle
                && SceneManager.GetActiveScene().name == Utils.Scenes.Home && UnityEngine.Object.FindObjectOfType<PlayerCurrency>() != null);

            Assert.True(loaded.Value);
            Assert.Equal(user.userId, MKUserID.CurrentUser.userId);
            Assert.Equal(750, PlayerCurrency.Instance.Coins.Value);
            Assert.Equal(2, PlayerLevel.Instance.Level.Value);
        }
        #endregion

        #region Conflicts
        /// <summary>
        /// Saves level 2 with 40 XP and 100 coins from this phone, then the other phone's save, then
        /// a change here that meets the other phone's save on the server.
        /// </summary>
        private UserRecord SaveIntoAConflict(int otherLevel, int otherXP, int otherCoins)
        {
            UseGameResolver();
            MKUser user = LogIn();
            LoadHome();
            PlayerLevel.Instance.Level.Value = 2;
            PlayerLevel.Instance.XP.Value = 40;
            PlayerCurrency.Instance.AddCoins(100, PlayerCurrency.CurrencyTypes.Soft, "Debug");
            Assert.True(SaveAndWait());
            // The other phone saves with clientVersion 1. This phone's next save then meets a
            // server copy it has not seen.
            SaveFromOtherPhone(user, 1, otherLevel, otherXP, otherCoins);

            PlayerCurrency.Instance.AddGems(1, PlayerCurrency.CurrencyTypes.Premium, "Debug");
            // The save is started but not awaited, so each test waits for the outcome it expects.
            // The returned record is the one the test watches while the resolver works.
            MKUserData.SaveToServer();
            return Backend.FindUser(user.userId);
        }

        [Fact]
        public void AConflictWithAHigherLevelOnTheServerTakesTheServerData()
        {
            UserRecord record = SaveIntoAConflict(5, 0, 9000);
            PlayerManager before = PlayerManager.Instance;

            // before turns null only once the old PlayerManager has been destroyed. The test waits
            // for that, for Home to be reloaded and for Idle, and then the server's level 5 and
            // 9000 coins are expected in the game.
            Wait(() => before == null && PlayerLevel.Instance != null && SceneManager.GetActiveScene().name == Utils.Scenes.Home
                && MKUserData.CurrentState == MKUserData.State.Idle, 15);

            Assert.Equal(5, PlayerLevel.Instance.Level.Value);
            Assert.Equal(9000, PlayerCurrency.Instance.Coins.Value);
            Assert.Equal(5L, record.data.integers["PlayerManager_Level"]);
        }

        [Fact]
        public void AConflictAtTheSameLevelAndXPKeepsThisPhonesData()
        {
            UserRecord record = SaveIntoAConflict(2, 40, 9000);
            PlayerManager before = PlayerManager.Instance;

            // At the same level and XP, this phone's data wins: the server record reaches version
            // 3 holding this phone's 100 coins and 1 gem.
            Wait(() => record.dataVersion == 3 && MKUserData.CurrentState == MKUserData.State.Idle, 15);

            Assert.Equal(100L, record.data.integers["PlayerCurrency_Coins"]);
            Assert.Equal(1L, record.data.integers["PlayerCurrency_Gems"]);
            Assert.Equal(100, PlayerCurrency.Instance.Coins.Value);
            // The same PlayerManager means no reload happened in this case.
            Assert.True(before == PlayerManager.Instance);
        }
        #endregion

        #region Data reset
        [Fact]
        public void ADataResetClearsEverythingButTheDataResetKeys()
        {
            // These three keys must survive the reset; the coin and level keys must not.
            MKUserData.SetBool("PlayerManager_GDPR", true);
            MKUserData.SetInt("MKNet_PrefsMigrated_Fix1", 1);
            MKUserData.SetString("MKNet_UserID", "user-1");
            MKUserData.SetInt("PlayerCurrency_Coins", 400);
            MKUserData.SetInt("PlayerManager_Level", 7);
            // Written only to PlayerPrefs and never tracked, yet the reset is expected to remove
            // it too.
            PlayerPrefs.SetString("Untracked_Key", "x");
            MKUserData.Save();

            DataReset.ClearUserData();

            Assert.True(MKUserData.GetBool("PlayerManager_GDPR"));
            Assert.Equal(1, MKUserData.GetInt("MKNet_PrefsMigrated_Fix1"));
            Assert.Equal("user-1", MKUserData.GetString("MKNet_UserID"));
            Assert.False(MKUserData.HasKey("PlayerCurrency_Coins"));
            Assert.False(MKUserData.HasKey("PlayerManager_Level"));
            Assert.False(PlayerPrefs.HasKey("PlayerManager_Level"));
            Assert.False(PlayerPrefs.HasKey("Untracked_Key"));
        }
        #endregion
    }
}
