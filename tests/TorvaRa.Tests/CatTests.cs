/*
 * Runs the cat features end to end as xUnit facts. Most facts build a fresh scene with
 * CatScene.Build, then call panel, menu and manager methods the way the player's taps would. They
 * then check the shared singletons (PlayerKitties, PlayerCurrency, PlayerTreats, HatManager) and
 * the cats as read back from storage by CatScene.SavedCats. Visits, level bars and panels settle
 * over frames, so some facts step the loop with StandInPlayer.RunFor or RunUntil. Stored prefs are
 * cleared after every fact so saved cats do not reach the next one.
 */
using System.Linq;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace TorvaRa.Tests
{
    /// <summary>
    /// The cat jobs: visits and adoption, extra cat slots, the collection, play, treats, hats and
    /// cat levels.
    /// </summary>
    public class CatTests : PlayerTest, System.IDisposable
    {
        // The user data store outlives the player loop's reset; later tests start without the cats.
        void System.IDisposable.Dispose()
        {
            // Explicit interface implementations cannot be called by their simple name, so the
            // Dispose() call below reaches a Dispose from the PlayerTest side and does not
            // recurse; prefs are cleared before it runs.
            MKPlayerPrefs.ClearPrefs();
            Dispose();
        }

        [Fact]
        public void VisitingCatAdoptedAndNamedJoinsCollectionAndIsSaved()
        {
            CatScene scene = CatScene.Build();

            // The player hurries the next visit.
            scene.Spawner.ForceCatVisit();
            // Single both finds the visitor and asserts that ForceCatVisit produced exactly one
            // visiting cat; none or two would throw here.
            CustomKittyAttributes visitor = PlayerKitties.Instance.CatCollection.Single(cat => cat.isVisiting);
            // A visitor is already in the collection and in the room, but it is not owned until
            // the player keeps it.
            Assert.False(visitor.owned);
            Assert.True(scene.Room.RoomKitties.ContainsCat(visitor.catId));

            // Tapping the cat opens its profile; the player keeps it in the collection and names it.
            ProfilePanel profile = scene.Panels.GetPanel<ProfilePanel>();
            profile.ConfigureKitty(visitor, true);
            profile.OnAddToCollection();
            NamePanel namePanel = scene.Panels.GetPanel<NamePanel>();
            namePanel.Configure(visitor);
            // The name goes into the panel's own input field, fetched by CatScene.Get, so
            // OnConfirmPressed reads it the way it would read typed text.
            CatScene.Get<TMPro.TMP_InputField>(namePanel, "nameInput").text = "Whiskers";
            // OnConfirmPressed returns whether the name was accepted; every check below rests on
            // this being true.
            Assert.True(namePanel.OnConfirmPressed());

            // The cat is read back from storage rather than from the in-memory collection, so the
            // save itself is under test.
            CustomKittyAttributes saved = CatScene.SavedCats().Single(cat => cat.catId == visitor.catId);
            Assert.True(saved.owned);
            Assert.False(saved.isVisiting);
            // Kept in the collection rather than at home, so it is owned but not placed.
            Assert.False(saved.placed);
            Assert.Equal("Whiskers", saved.GeneratedOrUserDefinedName);
            // Keeping it in the collection also takes the cat out of the room it was visiting.
            Assert.False(scene.Room.RoomKitties.ContainsCat(visitor.catId));
        }

        [Fact]
        public void VisitingCatNotKeptLeavesWithTheProfile()
        {
            CatScene scene = CatScene.Build();
            // A resident cat gives the save something to keep, so the checks below show that only
            // the visitor is dropped.
            KittyController resident = scene.AddCatToRoom("Tom");
            scene.Spawner.ForceCatVisit();
            CustomKittyAttributes visitor = PlayerKitties.Instance.CatCollection.Single(cat => cat.isVisiting);

            ProfilePanel profile = scene.Panels.GetPanel<ProfilePanel>();
            profile.ConfigureKitty(visitor, true);
            // Hiding the profile without pressing either add button is the player turning the
            // visitor away.
            profile.Hide();

            // The refused visitor must not be in storage at all, while the resident stays.
            Assert.DoesNotContain(CatScene.SavedCats(), cat => cat.catId == visitor.catId);
            Assert.Contains(CatScene.SavedCats(), cat => cat.catId == resident.Attributes.catId);
            Assert.False(scene.Room.RoomKitties.ContainsCat(visitor.catId));
        }

        [Fact]
        public void VisitingCatKeptAtHomeIsPaidForAndNotGivenFreeCoinsWhenUnaffordable()
        {
            CatScene scene = CatScene.Build();
            // Each cat costs 100 and the player has 150, so the first cat can be paid for and the
            // second cannot.
            scene.Data.House.CostOfAddingCatsLevels1To11 = 100;
            PlayerCurrency.Instance.AddCoins(150, PlayerCurrency.CurrencyTypes.Soft, "Test");
            RoomSelectorPanel selector = scene.AddRoomSelector();
            // The quest manager exists in the scene but is disabled, so Unity runs none of its
            // per-frame methods during the test.
            new GameObject("KittyQuestManager").AddComponent<KittyQuestManager>().enabled = false;
            ProfilePanel profile = scene.Panels.GetPanel<ProfilePanel>();
            // Both visitors are made before either is kept, so the second one meets the balance
            // that the first left behind.
            CustomKittyAttributes kept = scene.Spawner.AddCat(true), refused = scene.Spawner.AddCat(true);
            // Repeats the player's path for one visitor: open its profile, press Add to Home, then
            // pick this room in the selector and confirm.
            void KeepAtHome(CustomKittyAttributes visitor)
            {
                profile.ConfigureKitty(visitor, true);
                profile.OnAddToHome();
                // What a tap on the room does.
                selector.SelectedRoom = scene.Room;
                selector.OnConfirm();
            }

            KeepAtHome(kept);
            // 150 - 100 = 50 coins remain after the first cat is placed.
            Assert.Equal(50, PlayerCurrency.Instance.Coins.Value);
            Assert.True(CatScene.SavedCats().Single(cat => cat.catId == kept.catId).placed);
            // The kept cat is placed in storage and is also in the room.
            Assert.True(scene.Room.RoomKitties.ContainsCat(kept.catId));

            // Short of coins, the cat is not kept and dismissing the message pays nothing.
            KeepAtHome(refused);
            // With 50 coins against a cost of 100, a message panel is shown instead of the cat
            // being placed.
            Assert.True(scene.Panels.IsPanelActive<MessagePanel>());
            scene.Panels.GetPanel<MessagePanel>().OnConfirmPressed();
            // Confirming the message neither charges nor refunds: the balance stays at 50.
            Assert.Equal(50, PlayerCurrency.Instance.Coins.Value);
            Assert.False(refused.owned || refused.placed);
        }

        [Fact]
        public void CatsVisitWhenTheTimerRunsOutUnlessVisitsAreLocked()
        {
            CatScene scene = CatScene.Build();

            // Visits are locked and the spawn time is set one second in the past, so only the lock
            // can stop a visit during the half second that follows.
            LockdownManager.Instance.LockCatVisits = true;
            scene.Spawner.SetSpawnTimeExplicitly(System.DateTime.Now.AddSeconds(-1));
            StandInPlayer.RunFor(0.5f);
            Assert.DoesNotContain(PlayerKitties.Instance.CatCollection, cat => cat.isVisiting);

            LockdownManager.Instance.LockCatVisits = false;
            // Once the lock is lifted the overdue visit must start; RunUntil steps the loop for up
            // to 5 seconds and returns whether the condition came true.
            Assert.True(StandInPlayer.RunUntil(() => PlayerKitties.Instance.CatCollection.Any(cat => cat.isVisiting), 5f));
            // After a visit the next one is scheduled about an hour ahead; 59 minutes leaves room
            // for the time the run itself took.
            Assert.True(scene.Spawner.NextSpawnTime > System.DateTime.Now.AddMinutes(59));
            // The cost of skipping the wait is checked as 5 right after a visit.
            Assert.Equal(5, scene.Spawner.CurrentSkipCost);
        }

        [Fact]
        public void BadNameIsRefused()
        {
            CatScene scene = CatScene.Build();
            KittyController kitty = scene.AddCatToRoom("Tom");
            NamePanel namePanel = scene.Panels.GetPanel<NamePanel>();
            TMPro.TMP_InputField input = CatScene.Get<TMPro.TMP_InputField>(namePanel, "nameInput");
            string confirmed = null;

            // Two names hold banned words, one is only spaces and one is 30 characters long; each
            // must be refused.
            foreach (string badName in new[] { "Shitty Kitty", "Fluffy ass", "   ", "A name far too long for a cat" })
            {
                // The panel and its delegate are set up again on every pass, so each bad name is
                // tried from the same starting state.
                namePanel.Configure(kitty.Attributes);
                namePanel.SetConfirmDelegate(name => confirmed = name);
                input.text = badName;
                // A false result means the name was refused.
                Assert.False(namePanel.OnConfirmPressed());
            }

            // confirmed stays null only if no refused name ever reached the delegate.
            Assert.Null(confirmed);
            // The saved name is still the one given by AddCatToRoom.
            Assert.Equal("Tom", CatScene.SavedCats().Single(cat => cat.catId == kitty.Attributes.catId).GeneratedOrUserDefinedName);

            // Ordinary names that only contain a banned word inside them are kept.
            input.text = "Cassie";
            // The delegate set in the last pass of the loop is still in place and receives the
            // accepted name.
            Assert.True(namePanel.OnConfirmPressed());
            Assert.Equal("Cassie", confirmed);
        }

        [Fact]
        public void CatsStoredTwiceAreLoadedOnceAndLaterChangesAreStillSaved()
        {
            CatScene scene = CatScene.Build();
            KittyController kitty = scene.AddCatToRoom("Tom");
            CustomKittyAttributes[] saved = CatScene.SavedCats();
            // Writes every saved cat twice under the collection key, with a matching count, as if
            // the store held each cat twice.
            JsonHelper.SaveMKNetJson("PlayerKitties_Collection", saved.Concat(saved).ToArray());
            MKPlayerPrefs.SetInt("PlayerKitties_CollectionCount", saved.Length * 2);

            // Reloads the collection from that doubled store before the rename.
            PlayerKitties.Instance.LoadCats();
            NamePanel namePanel = scene.Panels.GetPanel<NamePanel>();
            namePanel.Configure(PlayerKitties.Instance.GetKitty(kitty.Attributes.catId));
            CatScene.Get<TMPro.TMP_InputField>(namePanel, "nameInput").text = "Whiskers";
            Assert.True(namePanel.OnConfirmPressed());

            // Assert.Single fails if two copies of Tom are saved, so the load must have merged the
            // copies and the rename must then have been written once.
            Assert.Equal("Whiskers", Assert.Single(CatScene.SavedCats(), cat => cat.catId == kitty.Attributes.catId).GeneratedOrUserDefinedName);
        }

        [Fact]
        public void ExtraCatSlotBoughtSpendsItsCostAndRaisesRoomLimit()
        {
            // A capacity of one means a single cat fills the room.
            CatScene scene = CatScene.Build(roomCapacity: 1);
            // The player has 25 gems; 15 remain after the purchase, so the slot costs 10.
            PlayerCurrency.Instance.AddGems(25, PlayerCurrency.CurrencyTypes.Soft, "Test", string.Empty);
            scene.AddCatToRoom();
            // The room must start full, or the later IsFullRoom check would prove nothing.
            Assert.True(scene.Room.IsFullRoom);

            AdditionalCatsPanel panel = scene.Panels.GetPanel<AdditionalCatsPanel>();
            panel.ShowForRoom(scene.Room);
            panel.OnAddCatSlot();

            Assert.Equal(15, PlayerCurrency.Instance.Gems.Value);
            // One extra slot is recorded for the room.
            Assert.Equal(1, scene.Room.RoomKitties.AdditionalNumberOfCats.Value);
            Assert.False(scene.Room.IsFullRoom);
            // The spawner can now find a room with space for a visitor.
            Assert.NotNull(KittySpawner.Instance.FindNextRoomWithAvailableSpace());
        }

        [Fact]
        public void ExtraCatSlotNotAffordedLeavesRoomLimit()
        {
            CatScene scene = CatScene.Build(roomCapacity: 1);
            // 5 gems is short of the 10 that the slot costs, as the previous test shows.
            PlayerCurrency.Instance.AddGems(5, PlayerCurrency.CurrencyTypes.Soft, "Test", string.Empty);

            AdditionalCatsPanel panel = scene.Panels.GetPanel<AdditionalCatsPanel>();
            panel.ShowForRoom(scene.Room);
            panel.OnAddCatSlot();

            // Nothing is spent and no slot is added.
            Assert.Equal(5, PlayerCurrency.Instance.Gems.Value);
            Assert.Equal(0, scene.Room.RoomKitties.AdditionalNumberOfCats.Value);
        }

        [Fact]
        public void CatMovedFromHouseToCollection()
        {
            CatScene scene = CatScene.Build();
            KittyController kitty = scene.AddCatToRoom("Tom");

            // The cat menu's move button asks first; confirming takes the cat out of the house.
            CatMenu menu = CatScene.Wire(CatScene.Child("CatMenu", kitty.transform).AddComponent<CatMenu>());
            // The move button only asks first; the cat leaves the house only when the question is
            // confirmed below.
            menu.OnSwapSelected();
            scene.Panels.GetPanel<CharacterMessagePanel>().OnConfirmPressed();

            CustomKittyAttributes saved = CatScene.SavedCats().Single(cat => cat.catId == kitty.Attributes.catId);
            // Moved to the collection, so it is still owned but no longer placed.
            Assert.False(saved.placed);
            Assert.True(saved.owned);
            Assert.False(scene.Room.RoomKitties.ContainsCat(saved.catId));
            // The house list drops the cat too, not only the room.
            Assert.DoesNotContain(PlayerKitties.Instance.CatCollectionInHouse, cat => cat.catId == saved.catId);

            // Placing it again puts it back in the room and the house list.
            scene.House.LoadKitty(PlayerKitties.Instance.GetKitty(saved.catId), scene.Room, false, false);
            Assert.True(scene.Room.RoomKitties.ContainsCat(saved.catId));
            Assert.Contains(PlayerKitties.Instance.CatCollectionInHouse, cat => cat.catId == saved.catId);
            Assert.True(CatScene.SavedCats().Single(cat => cat.catId == saved.catId).placed);
        }

        [Fact]
        public void PlayingWithCatOnFurnitureGivesXpAndCoinsAndStartsCooldown()
        {
            CatScene scene = CatScene.Build();
            KittyController kitty = scene.AddCatToRoom("Tom");
            // The sofa is given id F0001, which the cat records below as its last used item.
            FurnitureItem sofa = scene.AddFurniture("F0001", "Sofa");
            // The sofa sits 3 units from the cat, so the drag has separate start and end points on
            // screen.
            sofa.transform.position = new Vector3(3, 0, 0);

            // The player drags the cat onto the sofa; the sofa animation then ends.
            Drag(Camera.main.WorldToScreenPoint(kitty.transform.position), Camera.main.WorldToScreenPoint(sofa.transform.position));
            // Rewards are checked only after this call, which ends the sofa animation.
            kitty.PropAnimComplete();

            // At level 1, XP is just the adjusted bonus on the base XP, while coins are the base
            // plus the adjusted bonus on the base coins. Both are worked out from the scene's own
            // data, so the expected values follow that data.
            int xp = scene.Levels.GetAdjustedBonus(1, scene.Data.Furniture.BaseXP);
            int coins = scene.Data.Furniture.BaseCoins + scene.Levels.GetAdjustedBonus(1, scene.Data.Furniture.BaseCoins);
            Assert.Equal(xp, PlayerLevel.Instance.XP.Value);
            Assert.Equal(coins, PlayerCurrency.Instance.Coins.Value);
            // The cooldown is a private flag on the cat, read through CatScene.Get.
            Assert.True(CatScene.Get<bool>(kitty, "furnitureOnCoolDown"));
            Assert.Equal("F0001", PlayerKitties.Instance.GetKitty(kitty.Attributes.catId).lastUsedItemId);
        }

        [Fact]
        public void TappingACatOpensItsCatMenuUnlessCatTapsAreLocked()
        {
            CatScene scene = CatScene.Build();
            KittyController kitty = scene.AddCatToRoom("Tom");
            // The cat's world position is turned into screen space so that Tap hits it.
            Vector2 onTom = Camera.main.WorldToScreenPoint(kitty.transform.position);

            // A story moment keeps the player's taps off the cats.
            MasterCamera.Instance.LockKittyTap = true;
            Tap(onTom);
            // No CatMenu under the cat means the locked tap was ignored.
            Assert.Null(kitty.GetComponentInChildren<CatMenu>());

            MasterCamera.Instance.LockKittyTap = false;
            Tap(onTom);
            // The same tap opens the menu once the lock is lifted.
            Assert.NotNull(kitty.GetComponentInChildren<CatMenu>());
        }

        [Fact]
        public void TreatFedToCatUsesOneAndGivesTheCatItsBonus()
        {
            CatScene scene = CatScene.Build();
            // The cookie lasts 2 hours, doubles XP and triples coins; 4 left after one use means
            // the scene stocks 5.
            TreatItem cookie = scene.AddTreat("Cookie", hours: 2, xpMultiplier: 2, coinMultiplier: 3);
            // Treats are loaded after the cookie is added, so the player's stock includes it.
            PlayerTreats.Instance.LoadTreats();
            KittyController kitty = scene.AddCatToRoom("Tom");

            // In kitty cam the treat goes straight to the cat in view.
            MasterCamera.Instance.EnterKittyCam(kitty);
            // The selected kitty is set alongside kitty cam, pointing at the same cat.
            PlayerKitties.Instance.SelectedKitty = kitty.Attributes;
            TreatsManager.Instance.GiveTreat(cookie);

            // One cookie is used: 5 become 4.
            Assert.Equal(4, PlayerTreats.Instance.GetTreat("Cookie").amount);
            CustomKittyAttributes saved = CatScene.SavedCats().Single(cat => cat.catId == kitty.Attributes.catId);
            Assert.Equal("Cookie", saved.treatId);
            Assert.True(saved.HasTreat);
            // The multipliers saved on the cat are the tier's 2 and 3.
            Assert.Equal(2f, saved.xpMultiplier);
            Assert.Equal(3f, saved.coinMultiplier);
            // Tom is no longer among the room's cats without treats.
            Assert.DoesNotContain(kitty, TreatsManager.Instance.KittiesWithoutTreats(scene.Room));
        }

        [Fact]
        public void TreatChosenInTheTreatsPanelFromThePanCameraGoesToACatOfTheRoomPicked()
        {
            CatScene scene = CatScene.Build();
            scene.AddTreat("Cookie", hours: 2, xpMultiplier: 2, coinMultiplier: 3);
            PlayerTreats.Instance.LoadTreats();
            // Prefabs made for this test live beside the kitty prefab, under its parent.
            Transform prefabs = scene.KittyPrefab.transform.parent;
            // Gives the kitty prefab a treats menu, so each cat spawned from it carries one that
            // the player can tap.
            CatScene.Set(scene.KittyPrefab.GetComponent<KittyController>(), "treatsMenuPrefab", CatScene.Wire(CatScene.Child("TreatsMenu", prefabs).AddComponent<TreatsMenu>()));
            // A second room, R02, is built so the cat sits outside the scene's default room and
            // the selector has a real choice.
            RoomManager bedroom = CatScene.Make<RoomManager>("R02", scene.Room.transform.parent, room =>
            {
                CatScene.Set(room, "roomNumber", "R02");
                CatScene.Set(room, "groundMesh", CatScene.Child("Ground", room.transform).transform);
            });
            // The new room gets its own extra-slot pref, keyed by its room number like the others.
            bedroom.RoomKitties.AdditionalNumberOfCats = new ObservablePrefInt("RoomManager_AdditionalNumberOfCats_R02", 0);
            // It is listed with the house's renovated rooms next to the default room.
            scene.House.RoomsRenovated.Add(bedroom);
            KittyController kitty = scene.AddCatToRoom("Tom", bedroom);
            RoomSelectorPanel selector = scene.AddRoomSelector();
            // A PawManager is added to the scene before the treats flow runs.
            new GameObject("PawManager").AddComponent<PawManager>();
            TreatsPanel panel = CatScene.AddPanel<TreatsPanel>(scene.Panels.transform);
            // The panel's cell prefab and watch-ad button are wired by hand, since the panel is
            // built in code.
            CatScene.Set(panel, "cellPrefab", CatScene.Wire(CatScene.Child("TreatsCell", prefabs).AddComponent<TreatsCell>()));
            CatScene.Set(panel, "watchAdButton", CatScene.Child("WatchAd", panel.transform).AddComponent<WatchVideoCamera>());

            // From the house view the player picks the cookie, then the bedroom, then Tom.
            panel.Show();
            // Selecting the cookie cell moves the flow on to choosing a room.
            panel.GetComponentInChildren<TreatsCell>().OnSelect();
            selector.SelectedRoom = bedroom;
            selector.OnConfirm();
            // Assert.Single both fetches Tom's treats menu and demands exactly one before tapping
            // it.
            Assert.Single(kitty.GetComponentsInChildren<TreatsMenu>()).OnTreat();

            Assert.Equal("Cookie", CatScene.SavedCats().Single(cat => cat.catId == kitty.Attributes.catId).treatId);
            // One cookie is used, the same as in kitty cam.
            Assert.Equal(4, PlayerTreats.Instance.GetTreat("Cookie").amount);
        }

        [Fact]
        public void TreatRunsOutAfterItsHoursAndIsCleared()
        {
            // No scene is needed: the treat rules live on the attributes and the treat item alone.
            CustomKittyAttributes kitty = new CustomKittyAttributes { catId = "C1" };
            TreatItem cookie = ScriptableObject.CreateInstance<TreatItem>();
            CatScene.Set(cookie, "treatName", "Cookie");
            // A single tier lasting one hour, with all three multipliers at 2.
            CatScene.Set(cookie, "tiers", new[] { new TreatTier { duration = 1, xpMultiplier = 2, coinMultiplier = 2, explorationLuckMultiplier = 2 } });

            // A cat with no treat already counts as complete.
            Assert.True(kitty.IsTreatComplete());
            // Applies tier 0, the only tier.
            kitty.SetTreat(cookie, 0);
            Assert.False(kitty.IsTreatComplete());
            // The tier's exploration luck multiplier becomes the cat's luck multiplier.
            Assert.Equal(2f, kitty.luckMultiplier);

            // Moving the start back one hour makes the one-hour tier run out.
            kitty.treatStart = System.DateTime.Now.AddHours(-1);
            Assert.True(kitty.IsTreatComplete());
            // HasTreat turns false as soon as the treat is complete, even before ClearTreat.
            Assert.False(kitty.HasTreat);

            kitty.ClearTreat();
            Assert.True(string.IsNullOrEmpty(kitty.treatId));
            // Clearing resets the multipliers to 1.
            Assert.Equal(1f, kitty.xpMultiplier);
            Assert.Equal(1f, kitty.coinMultiplier);
        }

        [Fact]
        public void TreatBoughtSpendsCoinsAndAddsThePack()
        {
            CatScene scene = CatScene.Build();
            TreatItem cookie = scene.AddTreat("Cookie", hours: 2, xpMultiplier: 2, coinMultiplier: 2);
            // One pack size of 5, priced at 50 coins.
            scene.Data.Treats.PackAmounts = new[] { 5 };
            scene.Data.Treats.CookiePrices = new[] { 50 };
            PlayerTreats.Instance.LoadTreats();
            // 60 coins pays for one pack: 60 - 50 = 10 coins are left.
            PlayerCurrency.Instance.AddCoins(60, PlayerCurrency.CurrencyTypes.Soft, "Test");

            ShopTreatCell cell = CatScene.Make<ShopTreatCell>("ShopTreatCell", null, CatScene.WireCell);
            cell.Configure(cookie, 5);
            cell.OnBuy();

            Assert.Equal(10, PlayerCurrency.Instance.Coins.Value);
            // The 5 stocked by AddTreat plus one pack of 5 gives 10.
            Assert.Equal(10, PlayerTreats.Instance.GetTreat("Cookie").amount);

            // Without the coins for another pack nothing is added.
            cell.OnBuy();
            Assert.Equal(10, PlayerCurrency.Instance.Coins.Value);
            Assert.Equal(10, PlayerTreats.Instance.GetTreat("Cookie").amount);
        }

        [Fact]
        public void HatPutOnTakenOffAndBackInInventory()
        {
            CatScene scene = CatScene.Build();
            // An xpBonus of 0.25 yields the 1.25 XP multiplier checked below.
            ShopHatItem hat = scene.AddHat("HAT0001", xpBonus: 0.25f);
            // One hat of this kind is owned.
            HatManager.Instance.IncreaseHatOwned(hat);
            KittyController kitty = scene.AddCatToRoom("Tom");

            // Giving a hat shows a hat button over each cat; the player taps this cat's.
            HatManager.Instance.GiveHat(hat);
            kitty.HatMenu.OnHat();

            // Wearing it takes the hat out of the inventory: 1 becomes 0.
            Assert.Equal(0, HatManager.Instance.GetHatOwnedCount(hat));
            CustomKittyAttributes saved = CatScene.SavedCats().Single(cat => cat.catId == kitty.Attributes.catId);
            Assert.Equal("HAT0001", saved.hatId);
            // 1 + 0.25 = 1.25.
            Assert.Equal(1.25f, saved.xpMultiplier);

            // The cat menu takes it off again.
            CatMenu menu = CatScene.Wire(CatScene.Child("CatMenu", kitty.transform).AddComponent<CatMenu>());
            menu.OnRemoveHatSelected();

            // Taking it off returns it: 0 becomes 1.
            Assert.Equal(1, HatManager.Instance.GetHatOwnedCount(hat));
            saved = CatScene.SavedCats().Single(cat => cat.catId == kitty.Attributes.catId);
            Assert.False(saved.HasHat);
            // Without the hat the multiplier is back to 1.
            Assert.Equal(1f, saved.xpMultiplier);
        }

        [Fact]
        public void CatLevelsUpAtItsXpThresholdWithItsUnlockTier()
        {
            CatScene scene = CatScene.Build();
            ShopFurnitureItem bed = ScriptableObject.CreateInstance<ShopFurnitureItem>();
            UnlockLevel unlocks = ScriptableObject.CreateInstance<UnlockLevel>();
            // One unlock tier holding the bed, so the test can check that level 2 unlocks exactly
            // this item.
            unlocks.unlockTiers = new System.Collections.Generic.List<UnlockTier> { new UnlockTier { unlockItem = bed } };
            // The level is copied, changed and written back; writing it back keeps the change even
            // if CatLevel is a value type.
            CatLevel levelTwo = scene.Levels.CatLevels[1];
            levelTwo.unlockLevels = unlocks;
            scene.Levels.CatLevels[1] = levelTwo;
            KittyController kitty = scene.AddCatToRoom("Tom");
            CustomKittyAttributes attributes = kitty.Attributes;
            // XP a common cat needs to leave level 1.
            int threshold = scene.Levels.CalculateXPRequiredForLevel(1, KittyController.Rarity.Common);

            LevelProgress progress = CatScene.Make<LevelProgress>("LevelProgress", null, bar => CatScene.Wire(bar));
            bool levelledUp = false;
            // Attributes are passed by ref, and the callback records that a level up happened.
            progress.Configure(ref attributes, () => levelledUp = true);
            // Animating to the threshold plus 3 should reach level 2 with 3 XP carried over.
            progress.Animate(attributes.levelXP, threshold + 3);
            // The bar fills over frames, so the loop runs for up to 30 seconds.
            Assert.True(StandInPlayer.RunUntil(() => levelledUp, 30f));

            CustomKittyAttributes saved = CatScene.SavedCats().Single(cat => cat.catId == attributes.catId);
            Assert.Equal(2, saved.level);
            Assert.Equal(3, saved.levelXP);
            Assert.Same(bed, scene.Levels.GetUnlocksForLevel(saved.level).unlockTiers[0].unlockItem);
            // A cat at level 2 counts among the cats at or above level 2.
            Assert.Contains(attributes, scene.Levels.CatsAtOrAboveLevel(2));
            // In this scene's level data, a bonus of 10 at level 2 is adjusted to 11.
            Assert.Equal(11, scene.Levels.GetAdjustedBonus(saved.level, 10));
        }

        [Fact]
        public void CatBelowItsThresholdKeepsItsLevel()
        {
            CatScene scene = CatScene.Build();
            KittyController kitty = scene.AddCatToRoom("Tom");
            CustomKittyAttributes attributes = kitty.Attributes;

            LevelProgress progress = CatScene.Make<LevelProgress>("LevelProgress", null, bar => CatScene.Wire(bar));
            bool levelledUp = false;
            progress.Configure(ref attributes, () => levelledUp = true);
            // 4 XP is below the threshold, so no level up callback comes; the wait is on the saved
            // XP instead.
            progress.Animate(attributes.levelXP, 4);
            Assert.True(StandInPlayer.RunUntil(() => CatScene.SavedCats().Single(cat => cat.catId == attributes.catId).levelXP == 4, 30f));

            Assert.False(levelledUp);
            // The cat stays at level 1.
            Assert.Equal(1, CatScene.SavedCats().Single(cat => cat.catId == attributes.catId).level);
        }

        [Fact]
        public void LevelledUpCatIsSavedBackInItsRoomByTheLevelUpPanel()
        {
            CatScene scene = CatScene.Build();
            // A new-cat stage with its own RoomManager is built and hooked into the house.
            RoomManager newCatRoomManager = CatScene.Make<RoomManager>("NewCatRoom", null, room =>
            {
                CatScene.Set(room, "roomNumber", "NewCatRoom");
                CatScene.Set(room, "groundMesh", CatScene.Child("Ground", room.transform).transform);
            });
            NewCatRoom newCatRoom = CatScene.Make<NewCatRoom>("NewCatRoomStage", null, stage => CatScene.Set(stage, "newCatRoomManager", newCatRoomManager));
            CatScene.Set(scene.House, "newCatRoom", newCatRoom);
            // The main room gets a room camera node at the origin.
            CatScene.Set(scene.Room, "roomCameraNode", HouseScene.Node(scene.Room.transform, CameraNode.CameraNodeTypes.Room, Vector3.zero));
            CatLevelUpPanel panel = CatScene.AddPanel<CatLevelUpPanel>(scene.Panels.transform);
            // The world-space UI camera and a KittyCardManager are added before the panel is
            // shown.
            CatScene.Set(MasterCamera.Instance, "worldSpaceUICam", CatScene.Make<Camera>("WorldSpaceUICam"));
            CatScene.Make<KittyCardManager>("KittyCardManager");
            Transform prefabs = CatScene.Get<GameObject>(scene, "prefabs").transform;
            // Prefabs are shipped under these two resource paths before the panel needs them.
            CatScene.ShipPrefab("Prefabs/KittyCelebration", CatScene.Child("KittyCelebration", prefabs).AddComponent<KittyCelebration>().gameObject);
            CatScene.ShipPrefab("Prefabs/FurnitureCelebrationCollider", CatScene.Child("FurnitureCelebrationCollider", prefabs).AddComponent<FurnitureCelebrationCollider>().gameObject);
            CustomKittyAttributes attributes = scene.AddCatToRoom("Tom").Attributes;

            // The cat is first handed to the new-cat stage.
            newCatRoom.ConfigureRoom(attributes, true);
            panel.ShowWithKitty(attributes, scene.Room);
            // The panel becomes active only after some frames, so the loop runs for up to 10
            // seconds.
            Assert.True(StandInPlayer.RunUntil(() => panel.gameObject.activeSelf, 10f));
            panel.OnDone();

            // After OnDone the saved room number is the scene's main room again, not the stage's.
            Assert.Equal(CatScene.RoomNumber, CatScene.SavedCats().Single(cat => cat.catId == attributes.catId).roomNumber);
        }
    }
}
